using System;

namespace BRIVONOR.ImageProcessing
{
	public static partial class Vec
	{
		/// <summary>
		/// Filters with the odd-sized kernel: dst[i] is the sum of kernel[k] * src[i + k], so dst is
		/// 2 * (kernel length / 2) samples shorter than src.
		/// </summary>
		public static unsafe void Filter(BrivonorVector src, BrivonorVector dst, float[] kernel)
		{
			int kernelSize = kernel.Length;
			if ((kernelSize & 1) != 1)
			{
				throw new ArgumentException("Filter kernel size must be odd.");
			}
			int anchor = kernelSize / 2;

			using (new BrivonorVector.Operation(ref src, dst, -2 * anchor))
			{
				fixed (float* pKernel = kernel)
				{
					// The vector is filtered as an image of one line.
					Ipp.ippi.FilterRow_32f_C1R(src.Data + anchor, src.Length * sizeof(float), dst.Data,
						dst.Length * sizeof(float), new Ipp.IppiSize(dst.Length, 1), pKernel, kernelSize, anchor);
				}
			}
		}
	}
}
