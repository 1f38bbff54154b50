using System;
using System.Globalization;

namespace BRIVONOR.ImageProcessing
{
	public static class Tools
	{
		public static CultureInfo Culture = CultureInfo.GetCultureInfo("en-us");

		// Text Output formatting.
		//

		#region Text output formatting.
		//
		// Text output formatting.
		//

		/// <summary>
		/// Converts float number to string representation using user-supplied
		/// number of digits. For large numbers (with preceding zeros) there is
		/// a special handling, which forces output format to be 6 digits.
		/// </summary>
		/// <param name="x">Float number.</param>
		/// <param name="digits">Desired number of digits.</param>
		/// <param name="alignment">Alignment with regard to floating point.</param>
		/// <returns>String representation.</returns>
		public static String FormatFloat(double x, int digits, int alignment)
		{
			// nzeros is the number of digits before the decimal point, e.g. 1234.5 gives 4.
			int nzeros = (int)Math.Log10(Math.Abs(x)) + 1;
			// Values with fewer than 6 integer digits get at least that many significant digits,
			// so 1234.5 with digits 2 prints as 1235 instead of 1.2e+03.
			if (digits < nzeros && nzeros < 6)
			{
				digits = nzeros;
			}
			// Builds a composite format such as "{0,8:g4}": the alignment is the field width and
			// digits is the g precision.
			string format = String.Format("{{0,{0}:g{1}}}", alignment, digits);
			return String.Format(Culture, format, x);
		}

		#endregion

		//
		// Miscellaneous.
		//

		#region Miscellaneous
		//
		// Miscellaneous.
		//


		/// <summary>
		/// Remove element from array.
		/// </summary>
		/// <typeparam name="T">Element type.</typeparam>
		/// <param name="array">Array to be modified.</param>
		/// <param name="elem">Element to be removed.</param>
		/// <returns>Modified array.</returns>
		public static T[] RemoveFromArray<T>(T[] array, T elem)
		{
			// Returns the same array when elem is absent.
			if (Array.IndexOf(array, elem) < array.GetLowerBound(0))
			{
				return array;
			}
			// The result holds every element except the occurrences of elem.
			var res = new T[array.Length];
			int i = 0;
			foreach (T item in array)
			{
				if (!Equals(item, elem))
				{
					res[i++] = item;
				}
			}
			Array.Resize(ref res, i);
			return res;
		}
	}
		#endregion
}
