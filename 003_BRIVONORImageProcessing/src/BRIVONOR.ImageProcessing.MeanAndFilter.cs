namespace BRIVONOR.ImageProcessing
{
    using System;
    using BRIVONOR.ImageProcessing.Ipp;

    public static partial class Img
    {
		/// <summary>
		/// Fills one vector per plane with the mean of each column of the region, so each vector
		/// has roi.width entries.
		/// </summary>
		public static unsafe void MeanVertical(BrivonorImage src, BrivonorVector[] dst, IppiRect roi)
		{
            if (dst.Length != src.NumPlanes)
            {
                throw new ArgumentException("Dst array length must match number of source planes.");
            }

            AssureRoiValid(src, roi);

            IppiSize columnSize = new IppiSize(1, roi.height);

            for (int plane = 0; plane < src.NumPlanes; plane++)
            {
                if(dst[plane] == null) dst[plane] = new BrivonorVector();
                dst[plane].Init(roi.width);

                for (int i = 0; i < roi.width; i++)
                {
                    double mean;

                    if (src.PixelType == PixelType.Byte)
                    {
                        ippi.Mean_8u_C1R(
                            src.BytePixel[plane][roi.y] + roi.x + i,
                            src.Stride, columnSize, &mean);
                    }
                    else
                    {
                        ippi.Mean_32f_C1R(
                            src.FloatPixel[plane][roi.y] + roi.x + i,
                            src.Stride, columnSize, &mean, IppHintAlgorithm.Default);
                    }

                    dst[plane].Data[i] = (float)mean;
                }
            }

            BrivonorVector.SetPlotColorsRGB(dst);
		}

        /// <summary>
        /// Filters each row with the kernel; the result is 2 * anchor columns narrower than src, so
        /// only pixels whose whole kernel lies inside the image are produced.
        /// </summary>
        public static unsafe void FilterHorizontal(BrivonorImage src, BrivonorImage dst, float[] kernel)
		{
			int kernelSize = kernel.Length;

			if((kernelSize & 1) != 1)
			{
				throw new ArgumentException("Filter kernel size must be odd.");
			}

			int anchor = kernelSize / 2;

            using (BrivonorImage.Operation op = new BrivonorImage.Operation(ref src, dst, -2 * anchor, 0))
            {
                fixed (float* pKernel = kernel)
                {
                    for (int i = 0; i < dst.NumPlanes; i++)
                    {
                        if (src.PixelType == PixelType.Byte)
                        {
                            ippi.FilterRow32f_8u_C1R(
                                src.BytePlanes[i] + anchor,
                                src.Stride,
                                dst.BytePlanes[i],
                                dst.Stride, dst.Size, pKernel, kernelSize, anchor);
                        }
                        else
                        {
                            ippi.FilterRow_32f_C1R(
                                src.FloatPlanes[i] + anchor,
                                src.Stride,
                                dst.FloatPlanes[i],
                                dst.Stride, dst.Size, pKernel, kernelSize, anchor);
                        }
                    }
                }
            }
		}
    }
}
