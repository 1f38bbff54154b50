/*
 * Provides float vector operations on BrivonorVector: filling, padding, copying, splitting and
 * joining, sums, shift-by-shift matching scores, a difference filter, a quadratic least-squares
 * smoother and element-wise arithmetic. The element work is delegated to IPP signal functions,
 * given raw pointers taken from Data plus offsets. AssureSameLength and AssureRoiValid check
 * lengths and ranges before that pointer arithmetic runs. Methods that produce a result run their
 * IPP calls inside a BrivonorVector.Operation scope built from the sources, the destination and
 * either a result length or flags. The three matching methods share a lag layout, and Correlate
 * picks one of them by CorrType.
 */
using System;

namespace BRIVONOR.ImageProcessing
{
	public static partial class Vec
	{
		public static void AssureSameLength(BrivonorVector a, BrivonorVector b)
		{
			// A zero length counts as no buffer and is rejected before the lengths are compared,
			// so two empty vectors throw as well.
			if (a.Length == 0 || b.Length == 0)
			{
				throw new InvalidOperationException("No data buffer allocated.");
			}
			if (a.Length != b.Length)
			{
				throw new InvalidOperationException("Vectors must have same length.");
			}
		}

		/// <summary>
		/// Checks whether a region of interst (vector - (start, length)) is valid.
		/// </summary>
		/// <param name="a">vector</param>
		/// <param name="start">Vector - index of first element of region of interest.</param>
		/// <param name="length">Lengt of region of interest.</param>
		public static void AssureRoiValid(BrivonorVector a, int start, int length)
		{
			if (a.Length == 0) { throw new InvalidOperationException("No data buffer allocated.");}
			if (length <= 0) { throw new ArgumentException("Length must be positive.");}
			// For a 10-element vector, start 8 with length 3 ends at 11, which is more than 10, so
			// it throws; start 7 with length 3 passes.
			if (start < 0 || start + length > a.Length) { throw new ArgumentException("Borders outside of vector."); }
		}

		public static void Set(BrivonorVector dst, float value)
		{
			// Covers the whole vector; an empty dst throws from AssureRoiValid because its length
			// is zero.
			Set(dst, 0, dst.Length, value);
		}

		public static unsafe void Set(BrivonorVector dst, int start, int length, float value)
		{
			AssureRoiValid(dst, start, length);
			Ipp.ipps.Set_32f(value, dst.Data + start, length);
		}

		public static unsafe void Pad(BrivonorVector src, BrivonorVector dst, Single value, int left, int right)
		{
			// The result length is src.Length + left + right; for example, samples s0..s2 with
			// left 2 and right 1 give [v, v, s0, s1, s2, v].
			using (new BrivonorVector.Operation(ref src, dst, src.Length + left + right))
			{
				Ipp.ipps.Set_32f(value, dst.Data, left);
				Ipp.ipps.Copy_32f(src.Data, dst.Data + left, src.Length);
				Ipp.ipps.Set_32f(value, dst.Data + left + src.Length, right);
			}
		}

		/// <summary>
		/// Normalises the values of <paramref name="src"/> to the range from 0 to 1.
		/// </summary>
		/// <param name="src">Source vector.</param>
		/// <param name="dst">Destination vector.</param>
		public static unsafe void Normalize(BrivonorVector src, BrivonorVector dst)
		{
			float min, max;
			using (new BrivonorVector.Operation(ref src, dst, true))
			{
				Ipp.ipps.MinMax_32f(src.Data, src.Length, &min, &max);
				// The second argument is the divisor max - min; for a constant vector it is zero and
				// is replaced by 1, so every element becomes 0.
				float range = max - min;
				if (range == 0f) range = 1f;
				Ipp.ipps.Normalize_32f(src.Data, dst.Data, dst.Length, min, range);  // y = (x - min) / (max - min);
			}
		}

		public static void Copy(BrivonorVector src, BrivonorVector dst)
		{
			// With one object as both source and destination there is nothing to copy.
			if (src == dst) return;
			Copy(src, dst, 0, src.Length);
		}


		public static unsafe void Copy(BrivonorVector src, BrivonorVector dst, int start, int length)
		{
			if (src == dst)
			{
				// When both are the same object, the range is cut in place by CutBorders and no
				// range check runs here.
				src.CutBorders(start, length);
				return;
			}
			AssureRoiValid(src, start, length);
			// dst receives exactly length elements, starting at src[start].
			using (new BrivonorVector.Operation(ref src, dst, length))
			{
				Ipp.ipps.Copy_32f(src.Data + start, dst.Data, dst.Length);
			}
		}

		public static unsafe void Copy(BrivonorVector src, BrivonorVector dst, int dstStart)
		{
			if (src == dst) { throw new InvalidOperationException("Source and destination vectors must not be the same."); }
			// dst is not resized: src must fit inside dst from dstStart onward, and dst elements
			// outside that range keep their values.
			AssureRoiValid(dst, dstStart, src.Length);
			Ipp.ipps.Copy_32f(src.Data, dst.Data + dstStart, src.Length);
		}

		public static unsafe void SplitOddEven(BrivonorVector src, BrivonorVector even, BrivonorVector odd)
		{
			// CplxToReal reads src as n pairs, so even-indexed elements go to even and odd-indexed
			// ones to odd; for example [a, b, c, d] gives even [a, c] and odd [b, d]. An odd count
			// would leave one element without a pair.
			if (src.Length % 2 != 0)
			{
				throw new InvalidOperationException("Source length must be even.");
			}
			int n = src.Length / 2;
			using (new BrivonorVector.Operation(ref src, even, n))
			using (new BrivonorVector.Operation(ref src, odd, n))
			{
				Ipp.ipps.CplxToReal_32fc(src.Data, even.Data, odd.Data, n);
			}
		}

		public static unsafe void JoinOddEven(BrivonorVector even, BrivonorVector odd, BrivonorVector dst)
		{
			AssureSameLength(even, odd);
			// This undoes SplitOddEven: even[k] and odd[k] are interleaved into dst[2k] and
			// dst[2k+1], so dst is twice as long as either input.
			using (new BrivonorVector.Operation(ref even, ref odd, dst, even.Length * 2, false))
			{
				Ipp.ipps.RealToCplx_32f(even.Data, odd.Data, dst.Data, even.Length);
			}
		}

		public static float Sum(BrivonorVector src)
		{
			return Sum(src, 0, src.Length);
		}

		public static unsafe float Sum(BrivonorVector src, int start, int length)
		{
			// An empty src or an out-of-range window throws before any pointer is used.
			AssureRoiValid(src, start, length);
			float sum;
			Ipp.ipps.Sum_32f(src.Data + start, length, &sum, Ipp.IppHintAlgorithm.ippAlgHintNone);
			return sum;
		}

		public static void Correlate(BrivonorVector src1, BrivonorVector src2, BrivonorVector dst, int shift, CorrType type, CorrNorm norm)
		{
			// A CorrType value that is not listed here leaves dst untouched.
			switch (type)
			{
			case CorrType.CrossCorrDC:
				CrossCorrelate(src1, src2, dst, shift, norm);
				break;

			case CorrType.CrossCorrAC:
				CrossCorrelateAC(src1, src2, dst, shift, norm);
				break;

			case CorrType.SumAbsDiff:
				SumAbsDiff(src1, src2, dst, shift, norm);
				break;

			case CorrType.SumSquareDiff:
				SumSquareDiff(src1, src2, dst, shift, norm);
				break;
			}
		}

		public static unsafe void CrossCorrelateAC(BrivonorVector src1, BrivonorVector src2, BrivonorVector dst, int shift, CorrNorm norm)
		{
			BrivonorVector s1 = new BrivonorVector();
			BrivonorVector s2 = new BrivonorVector();
			float mean;
			// Each mean is taken over its whole source and subtracted into s1 and s2, not into the
			// inputs, so the correlation measures the variation around each mean.
			Ipp.ipps.Mean_32f(src1.Data, src1.Length, &mean, Ipp.IppHintAlgorithm.ippAlgHintNone);
			AddConstant(src1, s1, -mean);
			Ipp.ipps.Mean_32f(src2.Data, src2.Length, &mean, Ipp.IppHintAlgorithm.ippAlgHintNone);
			AddConstant(src2, s2, -mean);
			CrossCorrelate(s1, s2, dst, shift, norm);
		}

		public static unsafe void CrossCorrelate(BrivonorVector src1, BrivonorVector src2, BrivonorVector dst, int shift, CorrNorm norm)
		{
			int overlapLength;

			// Shifts from 0 to shift are tried in each direction, limited by the vector lengths.
			// The output holds n21 + n12 - 1 values with the zero shift at index n21 - 1. For
			// example, with shift 2 and two 5-element vectors, n21 = n12 = 3 and the output has 5
			// values, with zero shift at index 2.
			int n21 = Math.Min(shift + 1, src2.Length);
			int n12 = Math.Min(shift + 1, src1.Length);
			using (new BrivonorVector.Operation(ref src1, ref src2, dst, n21 + n12 - 1, false))
			{
				float dotprod;
				// src2 is advanced by i against src1, and the scores are written leftward from the
				// centre, so index n21 - 1 - i holds shift i.
				for (int i = 0; i < n21; i++)
				{
					// Only the overlapping samples take part; with lengths 5 and 5 and i = 2, the
					// overlap is 3.
					overlapLength = Math.Min(src1.Length, src2.Length - i);
					Ipp.ipps.DotProd_32f(src1.Data, src2.Data + i, overlapLength, &dotprod);

					float normVal;
					switch (norm)
					{
					case CorrNorm.OverlapLength:
						normVal = overlapLength;
						break;

					// Dividing by the product of the two L2 norms keeps each value between -1 and
					// 1, by the Cauchy–Schwarz inequality.
					case CorrNorm.SignalIntensity:
						float i1, i2;
						Ipp.ipps.Norm_L2_32f(src1.Data, overlapLength, &i1);
						Ipp.ipps.Norm_L2_32f(src2.Data + i, overlapLength, &i2);
						normVal = i1 * i2;
						break;

					default:
						normVal = 1f;
						break;
					}
					// A zero norm, for example over an all-zero overlap, is replaced by 1 so the
					// division stays finite.
					if (normVal == 0f) normVal = 1f;
					dst.Data[n21 - 1 - i] = dotprod / normVal;
				}

				// Starts at 1 because the zero shift was already written by the first loop. Here
				// src1 is advanced instead, and the scores are written rightward from the centre.
				for (int i = 1; i < n12; i++)
				{
					overlapLength = Math.Min(src1.Length - i, src2.Length);
					Ipp.ipps.DotProd_32f(src1.Data + i, src2.Data, overlapLength, &dotprod);

					float normVal;
					switch (norm)
					{
					case CorrNorm.OverlapLength:
						normVal = overlapLength;
						break;

					case CorrNorm.SignalIntensity:
						float i1, i2;
						Ipp.ipps.Norm_L2_32f(src1.Data + i, overlapLength, &i1);
						Ipp.ipps.Norm_L2_32f(src2.Data, overlapLength, &i2);
						normVal = i1 * i2;
						break;

					default:
						normVal = 1f;
						break;
					}

					if (normVal == 0f) normVal = 1f;
					dst.Data[n21 - 1 + i] = dotprod / normVal;
				}
			}
		}

		public static unsafe void SumAbsDiff(BrivonorVector src1, BrivonorVector src2, BrivonorVector dst, int shift, CorrNorm norm)
		{
			int overlapLength;

			// Uses the same shift layout as CrossCorrelate, but each score is the negated L1
			// distance, so smaller differences give larger values and the best match is the
			// maximum, as in correlation.
			int n21 = Math.Min(shift + 1, src2.Length);
			int n12 = Math.Min(shift + 1, src1.Length);
			using (new BrivonorVector.Operation(ref src1, ref src2, dst, n21 + n12 - 1, false))
			{
				float normdiff;
				for (int i = 0; i < n21; i++)
				{
					overlapLength = Math.Min(src1.Length, src2.Length - i);
					Ipp.ipps.NormDiff_L1_32f(src1.Data, src2.Data + i, overlapLength, &normdiff);

					float normVal;
					switch (norm)
					{
					case CorrNorm.OverlapLength:
						normVal = overlapLength;
						break;

					case CorrNorm.SignalIntensity:
						float i1, i2;
						Ipp.ipps.Norm_L1_32f(src1.Data, overlapLength, &i1);
						Ipp.ipps.Norm_L1_32f(src2.Data + i, overlapLength, &i2);
						// In this method, SignalIntensity divides by the mean of the two L1 norms
						// rather than by their product.
						normVal = (i1 + i2) / 2;
						break;

					default:
						normVal = 1f;
						break;
					}

					if (normVal == 0f) normVal = 1f;
					dst.Data[n21 - 1 - i] = -normdiff / normVal;
				}

				for (int i = 1; i < n12; i++)
				{
					overlapLength = Math.Min(src1.Length - i, src2.Length);
					Ipp.ipps.NormDiff_L1_32f(src1.Data + i, src2.Data, overlapLength, &normdiff);

					float normVal;
					switch (norm)
					{
					case CorrNorm.OverlapLength:
						normVal = overlapLength;
						break;

					case CorrNorm.SignalIntensity:
						float i1, i2;
						Ipp.ipps.Norm_L1_32f(src1.Data + i, overlapLength, &i1);
						Ipp.ipps.Norm_L1_32f(src2.Data, overlapLength, &i2);
						normVal = (i1 + i2) / 2;
						break;

					default:
						normVal = 1f;
						break;
					}

					if (normVal == 0f) normVal = 1f;
					dst.Data[n21 - 1 + i] = -normdiff / normVal;
				}
			}
		}

		public static unsafe void SumSquareDiff(BrivonorVector src1, BrivonorVector src2, BrivonorVector dst, int shift, CorrNorm norm)
		{
			int overlapLength;

			int n21 = Math.Min(shift + 1, src2.Length);
			int n12 = Math.Min(shift + 1, src1.Length);
			using (new BrivonorVector.Operation(ref src1, ref src2, dst, n21 + n12 - 1, false))
			{
				float normdiff;
				for (int i = 0; i < n21; i++)
				{
					overlapLength = Math.Min(src1.Length, src2.Length - i);
					// NormDiff_L2 returns the square root of the sum of squared differences, so it
					// is squared below; differences of 1 and 2 give sqrt(5), and the score is -5
					// before normalisation.
					Ipp.ipps.NormDiff_L2_32f(src1.Data, src2.Data + i, overlapLength, &normdiff);

					float normVal;
					switch (norm)
					{
					case CorrNorm.OverlapLength:
						normVal = overlapLength;
						break;

					case CorrNorm.SignalIntensity:
						float i1, i2;
						Ipp.ipps.Norm_L2_32f(src1.Data, overlapLength, &i1);
						Ipp.ipps.Norm_L2_32f(src2.Data + i, overlapLength, &i2);
						normVal = i1 * i2;
						break;

					default:
						normVal = 1f;
						break;
					}

					if (normVal == 0f) normVal = 1f;
					dst.Data[n21 - 1 - i] = -normdiff * normdiff / normVal;
				}

				for (int i = 1; i < n12; i++)
				{
					overlapLength = Math.Min(src1.Length - i, src2.Length);
					Ipp.ipps.NormDiff_L2_32f(src1.Data + i, src2.Data, overlapLength, &normdiff);

					float normVal;
					switch (norm)
					{
					case CorrNorm.OverlapLength:
						normVal = overlapLength;
						break;

					case CorrNorm.SignalIntensity:
						float i1, i2;
						Ipp.ipps.Norm_L2_32f(src1.Data + i, overlapLength, &i1);
						Ipp.ipps.Norm_L2_32f(src2.Data, overlapLength, &i2);
						normVal = i1 * i2;
						break;

					default:
						normVal = 1f;
						break;
					}

					if (normVal == 0f) normVal = 1f;
					dst.Data[n21 - 1 + i] = -normdiff * normdiff / normVal;
				}
			}
		}

		public static void Derive(BrivonorVector src, BrivonorVector dst, int radius)
		{
			if (radius <= 0)
			{
				throw new ArgumentException("Radius must be greater than zero.");
			}
			// The kernel is -1 at its first entry, +1 at its last and zero in between; for radius
			// 2 it is [-1, 0, 0, 0, 1]. Filter applies it, giving a difference between samples
			// 2·radius apart.
			var kernel = new Single[2 * radius + 1];
			kernel[0] = -1;
			kernel[2 * radius] = 1;
			Filter(src, dst, kernel);
		}

		/// <summary>
		/// Calculates the coefficients of a quadratic least squares fit for the given radius.
		/// Row j (0 . . <paramref name="radius"/>) holds the coefficients for a window that reaches
		/// j samples towards the vector border and <paramref name="radius"/> samples to the other side;
		/// row <paramref name="radius"/> holds the coefficients for the full window.
		/// </summary>
		/// <param name="radius">Radius of Quadradic fit.</param>
		/// <returns>A two-dimensional array of coefficients with size (radius + 1) x 3.</returns>
		public static Single[,] CalcQuadraticRegressionCoefficients(int radius)
		{
			if (radius <= 0)
			{
				throw new ArgumentException("Radius must be greater than zero.");
			}

			var t = new Single[radius + 1, 3];
			double n = 0;
			double st1 = 0, st2 = 0, st3 = 0, st4 = 0;
			// The sums n, st1..st4 grow as the window adds offsets di = radius, radius-1, ... down
			// to -i. Row i therefore uses radius + i + 1 points.
			for (int i = -radius; i <= radius; i++)
			{
				double di = -i, temp = di;
				n++;
				st1 += temp;
				temp *= di;
				st2 += temp;
				temp *= di;
				st3 += temp;
				temp *= di;
				st4 += temp;
				// Negative i only fills the sums; rows begin once the window reaches the centre
				// offset 0.
				if (i < 0) continue;
				// The divisor is the determinant of the normal matrix [[n, st1, st2], [st1, st2,
				// st3], [st2, st3, st4]]. The three coefficients are the first row of its inverse,
				// so a + b·x + c·x² is the weight of the sample at offset x in the fitted value at
				// offset 0.
				double det = 1 / (n * st2 * st4 + 2 * st1 * st2 * st3 - n * st3 * st3 - st1 * st1 * st4 - st2 * st2 * st2);
				// For radius 1 with the full window: n = 3, st1 = 0, st2 = 2, st3 = 0, st4 = 2,
				// and the determinant is 4. This gives a = 1, b = 0, c = -1, so the weights at
				// offsets -1, 0 and 1 are 0, 1 and 0: a parabola through three points keeps the
				// centre value.
				t[i, 0] = (Single)((st2 * st4 - st3 * st3) * det);
				t[i, 1] = (Single)((st2 * st3 - st1 * st4) * det);
				t[i, 2] = (Single)((st1 * st3 - st2 * st2) * det);
			}
			return t;
		}

		public static unsafe void FilterQuadraticRegression(BrivonorVector src, BrivonorVector dst, Single[,] qrc)
		{
			// The radius is taken from the row count of the coefficient table.
			int r = qrc.GetLength(0) - 1;

			int n = src.Length;
			// With n equal to 2r, the centre loop does not run and only border rows are used.
			if (n < 2 * r)
			{
				throw new ArgumentException("Source length must be >= 2 x filter radius.");
			}
			using (new BrivonorVector.Operation(ref src, dst, false))
			{
				Single* sp = src.Data;
				Single* dp = dst.Data;
				Single a, b, c;
				// The first r and the last r outputs use the shorter rows: row i reaches i samples
				// toward the border and r samples inward.
				for (int i = 0; i < r; i++)
				{
					a = qrc[i, 0];
					b = qrc[i, 1];
					c = qrc[i, 2];
					Single s0 = 0, s3 = 0;
					for (int j = -i; j <= r; j++)
					{
						Single q = a + b * j + c * j * j;
						s0 += sp[i + j] * q;
						// The end border is the mirror of the start, so offset j counts away from
						// the last element.
						s3 += sp[n - 1 - i - j] * q;
					}
					dp[i] = s0;
					dp[n - 1 - i] = s3;
				}
				a = qrc[r, 0];
				b = qrc[r, 1];
				c = qrc[r, 2];
				// Interior points use the full window from the last row.
				for (int i = r; i < n - r; i++)
				{
					Single s0 = 0;
					for (int j = -r; j <= r; j++)
					{
						Single q = a + b * j + c * j * j;
						s0 += sp[i + j] * q;
					}
					dp[i] = s0;
				}
			}
		}

		// Framework element-to-element operations.
		//

		public static unsafe void MulConstant(BrivonorVector src, BrivonorVector dst, float value)
		{
			using (new BrivonorVector.Operation(ref src, dst, true))
			{
				Ipp.ipps.MulC_32f(src.Data, value, dst.Data, dst.Length);
			}
		}

		public static unsafe void AddConstant(BrivonorVector src, BrivonorVector dst, float value)
		{
			using (new BrivonorVector.Operation(ref src, dst, true))
			{
				Ipp.ipps.AddC_32f(src.Data, value, dst.Data, dst.Length);
			}
		}

		public static unsafe void Add(BrivonorVector src, BrivonorVector dst)
		{
			AssureSameLength(src, dst);
			// IPP in-place addition: dst[k] becomes dst[k] + src[k]; Sub likewise gives dst[k] -
			// src[k].
			Ipp.ipps.Add_32f_I(src.Data, dst.Data, dst.Length);
		}

		public static unsafe void Sub(BrivonorVector src, BrivonorVector dst)
		{
			AssureSameLength(src, dst);
			Ipp.ipps.Sub_32f_I(src.Data, dst.Data, dst.Length);
		}

		public static unsafe void Mul(BrivonorVector src1, BrivonorVector src2, BrivonorVector dst)
		{
			AssureSameLength(src1, src2);
			using (new BrivonorVector.Operation(ref src1, ref src2, dst, true, true))
			{
				Ipp.ipps.Mul_32f(src1.Data, src2.Data, dst.Data, dst.Length);
			}
		}

		public static unsafe void Div(BrivonorVector src1, BrivonorVector src2, BrivonorVector dst)
		{
			AssureSameLength(src1, src2);
			using (new BrivonorVector.Operation(ref src1, ref src2, dst, true, true))
			{
				Ipp.ipps.Div_32f(src1.Data, src2.Data, dst.Data, dst.Length);
			}
		}

		public static unsafe void MulAcc(BrivonorVector src1, BrivonorVector src2, BrivonorVector dst)
		{
			AssureSameLength(src1, dst);
			AssureSameLength(src2, dst);
			// Adds src1[k]·src2[k] to dst[k] in place; all three vectors must be non-empty and of
			// equal length.
			Ipp.ipps.AddProduct_32f(src1.Data, src2.Data, dst.Data, dst.Length);
		}

		public static unsafe void AbsDiff(BrivonorVector src1, BrivonorVector src2, BrivonorVector dst)
		{
			AssureSameLength(src1, src2);
			using (new BrivonorVector.Operation(ref src1, ref src2, dst, true, true))
			{
				// The subtraction order does not matter, because Abs removes the sign.
				Ipp.ipps.Sub_32f(src1.Data, src2.Data, dst.Data, dst.Length);
				Ipp.ipps.Abs_32f_I(dst.Data, dst.Length);
			}
		}

		public static unsafe float Min(BrivonorVector src)
		{
			float min;
			Ipp.ipps.Min_32f(src.Data, src.Length, &min);
			return min;
		}

		public static unsafe float Max(BrivonorVector src)
		{
			float max;
			Ipp.ipps.Max_32f(src.Data, src.Length, &max);
			return max;
		}

		public static unsafe void MinMax(BrivonorVector src, out float min, out float max)
		{
			float fmin, fmax;
			Ipp.ipps.MinMax_32f(src.Data, src.Length, &fmin, &fmax);
			min = fmin;
			max = fmax;
		}

		public static unsafe void MinMaxIndex(BrivonorVector src, out float min, out int minidx, out float max, out int maxidx)
		{
			int fminidx, fmaxidx;
			float fmin, fmax;
			Ipp.ipps.MinMaxIndx_32f(src.Data, src.Length, &fmin, &fminidx, &fmax, &fmaxidx);
			min = fmin;
			minidx = fminidx;
			max = fmax;
			maxidx = fmaxidx;
		}

		public static unsafe float MaxAbs(BrivonorVector src)
		{
			float min, max;
			Ipp.ipps.MinMax_32f(src.Data, src.Length, &min, &max);
			// Returns a magnitude, not a signed value: min -5 and max 3 give 5.
			return max > -min ? max : -min;
		}

		public static unsafe void Threshold(BrivonorVector src, BrivonorVector dst, float level, Ipp.IppCmpOp lessOrGreater)
		{
			using (new BrivonorVector.Operation(ref src, dst, true))
			{
				// With the less comparison, values below level are set to level; with greater,
				// values above level are set to it.
				Ipp.ipps.Threshold_32f(src.Data, dst.Data, dst.Length, level, lessOrGreater);
			}
		}
	}
}
