// Stand-in for Intel IPP's signal (vector) functions (see IppTypes.cs). As in IPP, the binary
// operations take the second operand first: Sub(a, b) is b - a and Div(a, b) is b / a.
using System;

namespace BRIVONOR.ImageProcessing.Ipp
{
    /// <summary>
    /// Computes each IPP vector operation with a plain loop over raw float pointers; every function
    /// returns Ok without checking its pointers or length, unlike IPP, which returns a null-pointer
    /// or size error.
    /// </summary>
    public static unsafe class ipps
    {
        public static IppStatus Set_32f(float val, float* dst, int len)
        {
            for (int i = 0; i < len; i++) dst[i] = val;
            return IppStatus.Ok;
        }

        public static IppStatus Copy_32f(float* src, float* dst, int len)
        {
            Buffer.MemoryCopy(src, dst, 4L * len, 4L * len);
            return IppStatus.Ok;
        }

        public static IppStatus Abs_32f_I(float* srcDst, int len)
        {
            for (int i = 0; i < len; i++) srcDst[i] = Math.Abs(srcDst[i]);
            return IppStatus.Ok;
        }

        public static IppStatus AddC_32f(float* src, float val, float* dst, int len)
        {
            for (int i = 0; i < len; i++) dst[i] = src[i] + val;
            return IppStatus.Ok;
        }

        public static IppStatus MulC_32f(float* src, float val, float* dst, int len)
        {
            for (int i = 0; i < len; i++) dst[i] = src[i] * val;
            return IppStatus.Ok;
        }

        public static IppStatus Add_32f_I(float* src, float* srcDst, int len)
        {
            for (int i = 0; i < len; i++) srcDst[i] += src[i];
            return IppStatus.Ok;
        }

        /// <summary>srcDst = srcDst - src.</summary>
        public static IppStatus Sub_32f_I(float* src, float* srcDst, int len)
        {
            for (int i = 0; i < len; i++) srcDst[i] -= src[i];
            return IppStatus.Ok;
        }

        /// <summary>dst = src2 - src1.</summary>
        public static IppStatus Sub_32f(float* src1, float* src2, float* dst, int len)
        {
            for (int i = 0; i < len; i++) dst[i] = src2[i] - src1[i];
            return IppStatus.Ok;
        }

        public static IppStatus Mul_32f(float* src1, float* src2, float* dst, int len)
        {
            for (int i = 0; i < len; i++) dst[i] = src1[i] * src2[i];
            return IppStatus.Ok;
        }

        /// <summary>dst = src2 / src1.</summary>
        public static IppStatus Div_32f(float* src1, float* src2, float* dst, int len)
        {
            // A zero divisor gives infinity or NaN here with status Ok, where IPP reports a
            // division-by-zero warning.
            for (int i = 0; i < len; i++) dst[i] = src2[i] / src1[i];
            return IppStatus.Ok;
        }

        /// <summary>srcDst += src1 * src2.</summary>
        public static IppStatus AddProduct_32f(float* src1, float* src2, float* srcDst, int len)
        {
            for (int i = 0; i < len; i++) srcDst[i] += src1[i] * src2[i];
            return IppStatus.Ok;
        }

        /// <summary>dst = (src - sub) / div.</summary>
        public static IppStatus Normalize_32f(float* src, float* dst, int len, float sub, float div)
        {
            for (int i = 0; i < len; i++) dst[i] = (src[i] - sub) / div;
            return IppStatus.Ok;
        }

        /// <summary>Less raises the values below level to level; Greater lowers those above.</summary>
        public static IppStatus Threshold_32f(float* src, float* dst, int len, float level, IppCmpOp relOp)
        {
            for (int i = 0; i < len; i++)
                dst[i] = relOp == IppCmpOp.Less ? Math.Max(src[i], level) : relOp == IppCmpOp.Greater ? Math.Min(src[i], level) : src[i];
            return IppStatus.Ok;
        }

        /// <summary>Splits interleaved complex values into their real and imaginary parts.</summary>
        public static IppStatus CplxToReal_32fc(float* src, float* re, float* im, int len)
        {
            for (int i = 0; i < len; i++) {
                re[i] = src[2 * i];
                im[i] = src[2 * i + 1];
            }
            return IppStatus.Ok;
        }

        public static IppStatus RealToCplx_32f(float* re, float* im, float* dst, int len)
        {
            for (int i = 0; i < len; i++) {
                dst[2 * i] = re[i];
                dst[2 * i + 1] = im[i];
            }
            return IppStatus.Ok;
        }

        public static IppStatus Sum_32f(float* src, int len, float* sum, IppHintAlgorithm hint)
        {
            // The hint is ignored and the sum always accumulates in double, where IPP uses the
            // hint to choose between a faster and a more accurate algorithm.
            double s = 0;
            for (int i = 0; i < len; i++) s += src[i];
            *sum = (float)s;
            return IppStatus.Ok;
        }

        public static IppStatus Mean_32f(float* src, int len, float* mean, IppHintAlgorithm hint)
        {
            double s = 0;
            for (int i = 0; i < len; i++) s += src[i];
            *mean = (float)(s / len);
            return IppStatus.Ok;
        }

        public static IppStatus DotProd_32f(float* src1, float* src2, int len, float* dp)
        {
            double s = 0;
            for (int i = 0; i < len; i++) s += (double)src1[i] * src2[i];
            *dp = (float)s;
            return IppStatus.Ok;
        }

        public static IppStatus Norm_L1_32f(float* src, int len, float* norm)
        {
            double s = 0;
            for (int i = 0; i < len; i++) s += Math.Abs(src[i]);
            *norm = (float)s;
            return IppStatus.Ok;
        }

        public static IppStatus Norm_L2_32f(float* src, int len, float* norm)
        {
            double s = 0;
            for (int i = 0; i < len; i++) s += (double)src[i] * src[i];
            *norm = (float)Math.Sqrt(s);
            return IppStatus.Ok;
        }

        public static IppStatus NormDiff_L1_32f(float* src1, float* src2, int len, float* norm)
        {
            double s = 0;
            for (int i = 0; i < len; i++) s += Math.Abs(src1[i] - src2[i]);
            *norm = (float)s;
            return IppStatus.Ok;
        }

        public static IppStatus NormDiff_L2_32f(float* src1, float* src2, int len, float* norm)
        {
            double s = 0;
            for (int i = 0; i < len; i++) s += (double)(src1[i] - src2[i]) * (src1[i] - src2[i]);
            *norm = (float)Math.Sqrt(s);
            return IppStatus.Ok;
        }

        public static IppStatus Min_32f(float* src, int len, float* min)
        {
            // With len 0 this still reads src[0], where IPP returns a size error without reading.
            float m = src[0];
            for (int i = 1; i < len; i++) m = Math.Min(m, src[i]);
            *min = m;
            return IppStatus.Ok;
        }

        public static IppStatus Max_32f(float* src, int len, float* max)
        {
            float m = src[0];
            for (int i = 1; i < len; i++) m = Math.Max(m, src[i]);
            *max = m;
            return IppStatus.Ok;
        }

        public static IppStatus MinMax_32f(float* src, int len, float* min, float* max)
        {
            Min_32f(src, len, min);
            return Max_32f(src, len, max);
        }

        /// <summary>The first index of the minimum and of the maximum.</summary>
        public static IppStatus MinMaxIndx_32f(float* src, int len, float* min, int* minIndx, float* max, int* maxIndx)
        {
            int lo = 0, hi = 0;
            for (int i = 1; i < len; i++) {
                if (src[i] < src[lo]) lo = i;
                if (src[i] > src[hi]) hi = i;
            }
            *min = src[lo];
            *minIndx = lo;
            *max = src[hi];
            *maxIndx = hi;
            return IppStatus.Ok;
        }
    }
}
