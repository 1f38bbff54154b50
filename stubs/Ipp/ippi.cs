// Stand-in for Intel IPP's image functions (see IppTypes.cs). Images are single planes addressed by
// a pointer to the top-left pixel of the region and a step in bytes between lines. Results of 8u
// functions are rounded to the nearest value (ties to even) and saturated to 0..255; "Sfs"
// functions divide by 2^scaleFactor first. I-functions work in place on their last image.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace BRIVONOR.ImageProcessing.Ipp
{
    public static unsafe partial class ippi
    {
        static byte* Line(void* image, int step, int y) { return (byte*)image + (long)y * step; }
        static float* F(void* image, int step, int y) { return (float*)Line(image, step, y); }
        static byte* B(void* image, int step, int y) { return Line(image, step, y); }

        static byte Sat(double v)
        {
            v = Math.Round(v, MidpointRounding.ToEven);
            return (byte)(v < 0 ? 0 : v > 255 ? 255 : v);
        }

        static double Scale(int scaleFactor) { return Math.Pow(2, -scaleFactor); }

        /// <summary>
        /// The memory comes from Marshal.AllocHGlobal, which does not promise the 64-byte alignment
        /// IPP's allocators give.
        /// </summary>
        public static void* Malloc(int length) { return ipp.Malloc(length); }

        /// <summary>Frees memory from ippi.Malloc or ipp.Malloc: one deallocator for both.</summary>
        public static void Free(void* ptr) { ipp.Free(ptr); }

        #region set, copy, convert

        /// <summary>
        /// Neither here nor in the functions below is a zero roi size or a null pointer rejected.
        /// Each returns Ok, where IPP returns a size or null-pointer error. Resize only checks its
        /// clipped source region and gives Ok for an empty destination. As a result, Mean on an
        /// empty roi writes NaN from 0 / 0, Max writes 0, and MinMax writes float.MaxValue and
        /// float.MinValue.
        /// </summary>
        public static IppStatus Set_8u_C1R(byte value, byte* dst, int dstStep, IppiSize roi)
        {
            for (int y = 0; y < roi.height; y++)
                for (int x = 0; x < roi.width; x++) B(dst, dstStep, y)[x] = value;
            return IppStatus.Ok;
        }

        public static IppStatus Set_32f_C1R(float value, float* dst, int dstStep, IppiSize roi)
        {
            for (int y = 0; y < roi.height; y++)
                for (int x = 0; x < roi.width; x++) F(dst, dstStep, y)[x] = value;
            return IppStatus.Ok;
        }

        public static IppStatus Copy_8u_C1R(byte* src, int srcStep, byte* dst, int dstStep, IppiSize roi)
        {
            for (int y = 0; y < roi.height; y++)
                Buffer.MemoryCopy(B(src, srcStep, y), B(dst, dstStep, y), roi.width, roi.width);
            return IppStatus.Ok;
        }

        public static IppStatus Copy_32f_C1R(float* src, int srcStep, float* dst, int dstStep, IppiSize roi)
        {
            for (int y = 0; y < roi.height; y++)
                Buffer.MemoryCopy(F(src, srcStep, y), F(dst, dstStep, y), 4L * roi.width, 4L * roi.width);
            return IppStatus.Ok;
        }

        /// <summary>Packed three-channel pixels into three planes, channel c into plane c.</summary>
        public static IppStatus Copy_8u_C3P3R(byte* src, int srcStep, byte** dst, int dstStep, IppiSize roi)
        {
            for (int y = 0; y < roi.height; y++)
                for (int x = 0; x < roi.width; x++)
                    for (int c = 0; c < 3; c++) B(dst[c], dstStep, y)[x] = B(src, srcStep, y)[3 * x + c];
            return IppStatus.Ok;
        }

        public static IppStatus Convert_8u32f_C1R(byte* src, int srcStep, float* dst, int dstStep, IppiSize roi)
        {
            for (int y = 0; y < roi.height; y++)
                for (int x = 0; x < roi.width; x++) F(dst, dstStep, y)[x] = B(src, srcStep, y)[x];
            return IppStatus.Ok;
        }

        public static IppStatus Convert_32f8u_C1R(float* src, int srcStep, byte* dst, int dstStep, IppiSize roi, IppRoundMode round)
        {
            for (int y = 0; y < roi.height; y++)
                for (int x = 0; x < roi.width; x++) {
                    float v = F(src, srcStep, y)[x];
                    B(dst, dstStep, y)[x] = round == IppRoundMode.Zero ? Sat(Math.Truncate(v)) : Sat(v);
                }
            return IppStatus.Ok;
        }

        /// <summary>Maps vMin..vMax linearly onto 0..255, saturating outside.</summary>
        public static IppStatus Scale_32f8u_C1R(float* src, int srcStep, byte* dst, int dstStep, IppiSize roi, float vMin, float vMax)
        {
            // vMax at or below vMin is not checked here. Equal bounds make k infinite, and the
            // output bytes then come from infinite or NaN values. IPP instead reports a
            // scale-range error for such bounds.
            double k = 255.0 / (vMax - vMin);
            for (int y = 0; y < roi.height; y++)
                for (int x = 0; x < roi.width; x++) B(dst, dstStep, y)[x] = Sat((F(src, srcStep, y)[x] - vMin) * k);
            return IppStatus.Ok;
        }

        #endregion

        #region arithmetic

        public static IppStatus Add_32f_C1IR(float* src, int srcStep, float* srcDst, int srcDstStep, IppiSize roi)
        {
            for (int y = 0; y < roi.height; y++)
                for (int x = 0; x < roi.width; x++) F(srcDst, srcDstStep, y)[x] += F(src, srcStep, y)[x];
            return IppStatus.Ok;
        }

        public static IppStatus Add_8u32f_C1IR(byte* src, int srcStep, float* srcDst, int srcDstStep, IppiSize roi)
        {
            for (int y = 0; y < roi.height; y++)
                for (int x = 0; x < roi.width; x++) F(srcDst, srcDstStep, y)[x] += B(src, srcStep, y)[x];
            return IppStatus.Ok;
        }

        public static IppStatus Add_8u_C1RSfs(byte* src1, int src1Step, byte* src2, int src2Step, byte* dst, int dstStep, IppiSize roi, int scaleFactor)
        {
            double k = Scale(scaleFactor);
            for (int y = 0; y < roi.height; y++)
                for (int x = 0; x < roi.width; x++)
                    B(dst, dstStep, y)[x] = Sat((B(src1, src1Step, y)[x] + B(src2, src2Step, y)[x]) * k);
            return IppStatus.Ok;
        }

        public static IppStatus Add_8u_C1IRSfs(byte* src, int srcStep, byte* srcDst, int srcDstStep, IppiSize roi, int scaleFactor)
        {
            return Add_8u_C1RSfs(src, srcStep, srcDst, srcDstStep, srcDst, srcDstStep, roi, scaleFactor);
        }

        /// <summary>srcDst = srcDst - src.</summary>
        public static IppStatus Sub_32f_C1IR(float* src, int srcStep, float* srcDst, int srcDstStep, IppiSize roi)
        {
            for (int y = 0; y < roi.height; y++)
                for (int x = 0; x < roi.width; x++) F(srcDst, srcDstStep, y)[x] -= F(src, srcStep, y)[x];
            return IppStatus.Ok;
        }

        public static IppStatus AddC_32f_C1R(float* src, int srcStep, float value, float* dst, int dstStep, IppiSize roi)
        {
            for (int y = 0; y < roi.height; y++)
                for (int x = 0; x < roi.width; x++) F(dst, dstStep, y)[x] = F(src, srcStep, y)[x] + value;
            return IppStatus.Ok;
        }

        public static IppStatus AddC_8u_C1RSfs(byte* src, int srcStep, byte value, byte* dst, int dstStep, IppiSize roi, int scaleFactor)
        {
            double k = Scale(scaleFactor);
            for (int y = 0; y < roi.height; y++)
                for (int x = 0; x < roi.width; x++) B(dst, dstStep, y)[x] = Sat((B(src, srcStep, y)[x] + value) * k);
            return IppStatus.Ok;
        }

        public static IppStatus SubC_8u_C1RSfs(byte* src, int srcStep, byte value, byte* dst, int dstStep, IppiSize roi, int scaleFactor)
        {
            double k = Scale(scaleFactor);
            for (int y = 0; y < roi.height; y++)
                for (int x = 0; x < roi.width; x++) B(dst, dstStep, y)[x] = Sat((B(src, srcStep, y)[x] - value) * k);
            return IppStatus.Ok;
        }

        public static IppStatus MulC_32f_C1R(float* src, int srcStep, float value, float* dst, int dstStep, IppiSize roi)
        {
            for (int y = 0; y < roi.height; y++)
                for (int x = 0; x < roi.width; x++) F(dst, dstStep, y)[x] = F(src, srcStep, y)[x] * value;
            return IppStatus.Ok;
        }

        public static IppStatus MulC_8u_C1RSfs(byte* src, int srcStep, byte value, byte* dst, int dstStep, IppiSize roi, int scaleFactor)
        {
            double k = Scale(scaleFactor);
            for (int y = 0; y < roi.height; y++)
                for (int x = 0; x < roi.width; x++) B(dst, dstStep, y)[x] = Sat(B(src, srcStep, y)[x] * value * k);
            return IppStatus.Ok;
        }

        /// <summary>srcDst = srcDst * (1 - alpha) + src * alpha.</summary>
        public static IppStatus AddWeighted_32f_C1IR(float* src, int srcStep, float* srcDst, int srcDstStep, IppiSize roi, float alpha)
        {
            for (int y = 0; y < roi.height; y++)
                for (int x = 0; x < roi.width; x++)
                    F(srcDst, srcDstStep, y)[x] = F(srcDst, srcDstStep, y)[x] * (1 - alpha) + F(src, srcStep, y)[x] * alpha;
            return IppStatus.Ok;
        }

        public static IppStatus Abs_32f_C1R(float* src, int srcStep, float* dst, int dstStep, IppiSize roi)
        {
            for (int y = 0; y < roi.height; y++)
                for (int x = 0; x < roi.width; x++) F(dst, dstStep, y)[x] = Math.Abs(F(src, srcStep, y)[x]);
            return IppStatus.Ok;
        }

        public static IppStatus AbsDiff_32f_C1R(float* src1, int src1Step, float* src2, int src2Step, float* dst, int dstStep, IppiSize roi)
        {
            for (int y = 0; y < roi.height; y++)
                for (int x = 0; x < roi.width; x++) F(dst, dstStep, y)[x] = Math.Abs(F(src1, src1Step, y)[x] - F(src2, src2Step, y)[x]);
            return IppStatus.Ok;
        }

        public static IppStatus AbsDiff_8u_C1R(byte* src1, int src1Step, byte* src2, int src2Step, byte* dst, int dstStep, IppiSize roi)
        {
            for (int y = 0; y < roi.height; y++)
                for (int x = 0; x < roi.width; x++) B(dst, dstStep, y)[x] = (byte)Math.Abs(B(src1, src1Step, y)[x] - B(src2, src2Step, y)[x]);
            return IppStatus.Ok;
        }

        #endregion

        #region statistics

        public static IppStatus Mean_8u_C1R(byte* src, int srcStep, IppiSize roi, double* mean)
        {
            double s = 0;
            for (int y = 0; y < roi.height; y++)
                for (int x = 0; x < roi.width; x++) s += B(src, srcStep, y)[x];
            *mean = s / ((double)roi.width * roi.height);
            return IppStatus.Ok;
        }

        public static IppStatus Mean_32f_C1R(float* src, int srcStep, IppiSize roi, double* mean, IppHintAlgorithm hint)
        {
            double s = 0;
            for (int y = 0; y < roi.height; y++)
                for (int x = 0; x < roi.width; x++) s += F(src, srcStep, y)[x];
            *mean = s / ((double)roi.width * roi.height);
            return IppStatus.Ok;
        }

        public static IppStatus Max_8u_C1R(byte* src, int srcStep, IppiSize roi, byte* max)
        {
            byte m = 0;
            for (int y = 0; y < roi.height; y++)
                for (int x = 0; x < roi.width; x++) m = Math.Max(m, B(src, srcStep, y)[x]);
            *max = m;
            return IppStatus.Ok;
        }

        public static IppStatus MinMax_32f_C1R(float* src, int srcStep, IppiSize roi, float* min, float* max)
        {
            float lo = float.MaxValue, hi = float.MinValue;
            for (int y = 0; y < roi.height; y++)
                for (int x = 0; x < roi.width; x++) {
                    lo = Math.Min(lo, F(src, srcStep, y)[x]);
                    hi = Math.Max(hi, F(src, srcStep, y)[x]);
                }
            *min = lo;
            *max = hi;
            return IppStatus.Ok;
        }

        #endregion

        #region geometry

        /// <summary>Horizontal flips top and bottom, Vertical flips left and right, Both does both.</summary>
        static IppStatus Mirror(byte* src, int srcStep, byte* dst, int dstStep, IppiSize roi, IppiAxis axis, int pixelBytes)
        {
            byte[] image = new byte[roi.width * roi.height * pixelBytes];
            for (int y = 0; y < roi.height; y++)
                Marshal.Copy((IntPtr)Line(src, srcStep, y), image, y * roi.width * pixelBytes, roi.width * pixelBytes);
            for (int y = 0; y < roi.height; y++) {
                int sy = axis == IppiAxis.Vertical ? y : roi.height - 1 - y;
                for (int x = 0; x < roi.width; x++) {
                    int sx = axis == IppiAxis.Horizontal ? x : roi.width - 1 - x;
                    for (int b = 0; b < pixelBytes; b++)
                        Line(dst, dstStep, y)[x * pixelBytes + b] = image[(sy * roi.width + sx) * pixelBytes + b];
                }
            }
            return IppStatus.Ok;
        }

        public static IppStatus Mirror_8u_C1R(byte* src, int srcStep, byte* dst, int dstStep, IppiSize roi, IppiAxis axis)
        { return Mirror(src, srcStep, dst, dstStep, roi, axis, 1); }

        public static IppStatus Mirror_8u_C1IR(byte* srcDst, int step, IppiSize roi, IppiAxis axis)
        { return Mirror(srcDst, step, srcDst, step, roi, axis, 1); }

        public static IppStatus Mirror_32f_C1R(float* src, int srcStep, float* dst, int dstStep, IppiSize roi, IppiAxis axis)
        { return Mirror((byte*)src, srcStep, (byte*)dst, dstStep, roi, axis, 4); }

        public static IppStatus Mirror_32f_C1IR(float* srcDst, int step, IppiSize roi, IppiAxis axis)
        { return Mirror((byte*)srcDst, step, (byte*)srcDst, step, roi, axis, 4); }

        /// <summary>
        /// The centre of destination pixel (x, y) lies at (srcRoi.x + (x + 0.5) / xFactor, srcRoi.y +
        /// (y + 0.5) / yFactor) in the source: nearest neighbour takes the source pixel there, linear
        /// interpolates between the four nearest centres; srcRoi is clipped to the image and the
        /// source coordinates to srcRoi.
        /// </summary>
        static IppStatus Resize(Func<int, int, double> src, IppiSize srcSize, IppiRect srcRoi, Action<int, int, double> dst,
            IppiSize dstRoiSize, double xFactor, double yFactor, int interpolation)
        {
            int x0 = Math.Max(0, srcRoi.x), y0 = Math.Max(0, srcRoi.y);
            int x1 = Math.Min(srcSize.width, srcRoi.x + srcRoi.width) - 1, y1 = Math.Min(srcSize.height, srcRoi.y + srcRoi.height) - 1;
            if (x1 < x0 || y1 < y0)
                return IppStatus.SizeErr;
            for (int y = 0; y < dstRoiSize.height; y++)
                for (int x = 0; x < dstRoiSize.width; x++) {
                    // Any interpolation value other than Linear falls through to nearest neighbour
                    // here. IPP also has cubic and other modes, and it rejects values it does not
                    // know.
                    if (interpolation == (int)IppiInterpolationType.Linear) {
                        double sx = Math.Min(Math.Max(x0 + (x + 0.5) / xFactor - 0.5, x0), x1);
                        double sy = Math.Min(Math.Max(y0 + (y + 0.5) / yFactor - 0.5, y0), y1);
                        int ix = (int)sx, iy = (int)sy, jx = Math.Min(ix + 1, x1), jy = Math.Min(iy + 1, y1);
                        double fx = sx - ix, fy = sy - iy;
                        dst(x, y, (src(ix, iy) * (1 - fx) + src(jx, iy) * fx) * (1 - fy) + (src(ix, jy) * (1 - fx) + src(jx, jy) * fx) * fy);
                    } else {
                        dst(x, y, src(Math.Min(x0 + (int)((x + 0.5) / xFactor), x1), Math.Min(y0 + (int)((y + 0.5) / yFactor), y1)));
                    }
                }
            return IppStatus.Ok;
        }

        public static IppStatus Resize_8u_C1R(byte* src, IppiSize srcSize, int srcStep, IppiRect srcRoi, byte* dst, int dstStep,
            IppiSize dstRoiSize, double xFactor, double yFactor, int interpolation)
        {
            return Resize((x, y) => B(src, srcStep, y)[x], srcSize, srcRoi, (x, y, v) => B(dst, dstStep, y)[x] = Sat(v),
                dstRoiSize, xFactor, yFactor, interpolation);
        }

        public static IppStatus Resize_32f_C1R(float* src, IppiSize srcSize, int srcStep, IppiRect srcRoi, float* dst, int dstStep,
            IppiSize dstRoiSize, double xFactor, double yFactor, int interpolation)
        {
            return Resize((x, y) => F(src, srcStep, y)[x], srcSize, srcRoi, (x, y, v) => F(dst, dstStep, y)[x] = (float)v,
                dstRoiSize, xFactor, yFactor, interpolation);
        }

        #endregion

        #region filters

        /// <summary>
        /// Column filter: dst(x, y) = sum of kernel[i] * src(x, y + i - anchor), src pointing at
        /// the pixel under the anchor of the first output pixel.
        /// </summary>
        public static IppStatus FilterColumn_32f_C1R(float* src, int srcStep, float* dst, int dstStep, IppiSize roi, float* kernel, int kernelSize, int anchor)
        {
            for (int y = 0; y < roi.height; y++)
                for (int x = 0; x < roi.width; x++) {
                    double s = 0;
                    for (int i = 0; i < kernelSize; i++) s += kernel[i] * F(src, srcStep, y + i - anchor)[x];
                    F(dst, dstStep, y)[x] = (float)s;
                }
            return IppStatus.Ok;
        }

        public static IppStatus FilterColumn32f_8u_C1R(byte* src, int srcStep, byte* dst, int dstStep, IppiSize roi, float* kernel, int kernelSize, int anchor)
        {
            for (int y = 0; y < roi.height; y++)
                for (int x = 0; x < roi.width; x++) {
                    double s = 0;
                    for (int i = 0; i < kernelSize; i++) s += kernel[i] * B(src, srcStep, y + i - anchor)[x];
                    B(dst, dstStep, y)[x] = Sat(s);
                }
            return IppStatus.Ok;
        }

        /// <summary>Row filter: dst(x, y) = sum of kernel[i] * src(x + i - anchor, y).</summary>
        public static IppStatus FilterRow_32f_C1R(float* src, int srcStep, float* dst, int dstStep, IppiSize roi, float* kernel, int kernelSize, int anchor)
        {
            for (int y = 0; y < roi.height; y++)
                for (int x = 0; x < roi.width; x++) {
                    double s = 0;
                    for (int i = 0; i < kernelSize; i++) s += kernel[i] * F(src, srcStep, y)[x + i - anchor];
                    F(dst, dstStep, y)[x] = (float)s;
                }
            return IppStatus.Ok;
        }

        public static IppStatus FilterRow32f_8u_C1R(byte* src, int srcStep, byte* dst, int dstStep, IppiSize roi, float* kernel, int kernelSize, int anchor)
        {
            for (int y = 0; y < roi.height; y++)
                for (int x = 0; x < roi.width; x++) {
                    double s = 0;
                    for (int i = 0; i < kernelSize; i++) s += kernel[i] * B(src, srcStep, y)[x + i - anchor];
                    B(dst, dstStep, y)[x] = Sat(s);
                }
            return IppStatus.Ok;
        }

        static IppStatus Median(Func<int, int, float> src, Action<int, int, float> dst, IppiSize roi, IppiSize mask, IppiPoint anchor)
        {
            float[] window = new float[mask.width * mask.height];
            for (int y = 0; y < roi.height; y++)
                for (int x = 0; x < roi.width; x++) {
                    int n = 0;
                    for (int j = 0; j < mask.height; j++)
                        for (int i = 0; i < mask.width; i++) window[n++] = src(x + i - anchor.x, y + j - anchor.y);
                    Array.Sort(window);
                    // Even mask sizes are accepted here and give the upper of the two middle
                    // values; for example, a 2 x 2 mask takes sorted index 2 of 4. IPP returns a
                    // mask-size error for even mask dimensions.
                    dst(x, y, window[window.Length / 2]);
                }
            return IppStatus.Ok;
        }

        /// <summary>Median of the mask around each pixel; src points at the first output pixel.</summary>
        public static IppStatus FilterMedian_8u_C1R(byte* src, int srcStep, byte* dst, int dstStep, IppiSize roi, IppiSize mask, IppiPoint anchor)
        {
            return Median((x, y) => B(src, srcStep, y)[x], (x, y, v) => B(dst, dstStep, y)[x] = (byte)v, roi, mask, anchor);
        }

        public static IppStatus FilterMedian_32f_C1R(float* src, int srcStep, float* dst, int dstStep, IppiSize roi, IppiSize mask, IppiPoint anchor)
        {
            return Median((x, y) => F(src, srcStep, y)[x], (x, y, v) => F(dst, dstStep, y)[x] = v, roi, mask, anchor);
        }

        #endregion
    }
}
