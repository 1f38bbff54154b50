/*
 * Reads typed values from named child elements of an XmlNode. Each Demand method wraps any
 * failure, such as a missing child or unparsable text, in a DataSourceException whose message
 * names the element and, when the parent is not null, includes its outer XML. Each Try method
 * instead returns a default (empty string, 0, 0.0 or default DateTime) when the child is missing
 * or its text doesn't parse.
 */
using System;
using System.Xml;
using System.Globalization;

namespace BRIVONOR.Lib.Report.Xml
{
	/// <summary>
	/// A class to parse XML data in various formats
	/// </summary>
	internal static class XmlParser
	{
		// ===========================
		#region Methods

		public static readonly CultureInfo Culture = CultureInfo.GetCultureInfo("en-us");
		#region XmlStrings
		public static string DemandString(XmlNode parent, string name)
		{
			string msg;
			try
			{
				// A missing child makes parent[name] null, so reading InnerText throws a
				// NullReferenceException, which is caught and rewrapped.
				return parent[name].InnerText;
			}
			catch (Exception ex)
			{
				msg = "Could not read '" + name + "' from XML node:";
				if (parent != null)
					msg += "\n\n" + parent.OuterXml;
				throw new DataSourceException(msg, ex);
			}
		}

		public static string TryString(XmlNode parent, string name)
		{
			string retVal = "";
			// dont catch
			// user can check XML node afterwards
			XmlNode node = parent[name];
			if (node == null)
				return retVal;
			return node.InnerText;
		}
		#endregion

		#region XmlInts
		public static int DemandInt(XmlNode parent, string name)
		{
			string msg;

			try
			{
				return int.Parse(parent[name].InnerText);
			}
			catch (Exception ex)
			{
				msg = "Could not read '" + name + "' from XML node:";
				if (parent != null)
					msg += "\n\n" + parent.OuterXml;
				throw new DataSourceException(msg, ex);
			}
		}

		public static int TryInt(XmlNode parent, string name)
		{
			int retVal = 0;
			XmlNode node = parent[name];
			if (node != null)
				int.TryParse(node.InnerText, out retVal);
			return retVal;
		}
		#endregion

		#region XmlDoubles
		public static double DemandDouble(XmlNode parent, string name)
		{
			string str, msg;

			try
			{
				str = parent[name].InnerText;
				// Commas become dots before parsing with en-US, so "12,5" and "12.5" both read as
				// 12.5.
				str = str.Replace(",", ".");
				return double.Parse(str, Culture);
			}
			catch (Exception ex)
			{
				msg = "Could not read '" + name + "' from XML node:";
				if (parent != null)
					msg += "\n\n" + parent.OuterXml;
				throw new DataSourceException(msg, ex);
			}
		}

		public static double TryDouble(XmlNode parent, string name)
		{
			double retVal = 0.0;
			XmlNode node = parent[name];
			if (node != null)
			{
				string str = node.InnerText;
				str = str.Replace(",", ".");
				// NumberStyles.Float accepts sign, decimal point and exponent but no thousands
				// separator; a failed parse sets retVal to 0.0.
				double.TryParse(str, NumberStyles.Float, Culture, out retVal);
			}
			return retVal;
		}
		#endregion

		#region XmlDateTimes
		public static DateTime DemandDateTime(XmlNode parent, string name)
		{
			string msg;
			try
			{
				// Trimming a trailing 'Z' makes DateTime.Parse read the value as an
				// unspecified-kind time instead of converting UTC to local time; the current
				// culture applies.
				return DateTime.Parse(parent[name].InnerText.TrimEnd('Z'));
			}
			catch (Exception ex)
			{
				msg = "Could not read '" + name + "' from XML node:";
				if (parent != null)
					msg += "\n\n" + parent.OuterXml;
				throw new DataSourceException(msg, ex);
			}
		}

		public static DateTime TryDateTime(XmlNode parent, string name)
		{
			DateTime retVal = new DateTime();
			XmlNode node = parent[name];
			if (node != null)
				DateTime.TryParse(node.InnerText.TrimEnd('Z'), out retVal);
			return retVal;
		}
		#endregion
		#endregion
		// ===========================
	}
}
