// Stand-in for Intel IPP's real 2D Fourier transforms (see IppTypes.cs). Spectra are kept in IPP's
// RCPack2D layout: of the complex spectrum F(v, u) of a w x h image only the half u = 0..w/2 is
// stored, the other half being its complex conjugate. Column 0 (and column w-1 for even w) holds
// the spectrum column u = 0 (and u = w/2) packed along y: Re F(0), then Re F(k), Im F(k) pairs,
// then Re F(h/2) for even h. The columns between hold Re, Im pairs of F(v, u), u = 1..(w-1)/2.
using System;
using System.Collections.Generic;

namespace BRIVONOR.ImageProcessing.Ipp
{
    public static unsafe partial class ippi
    {
        const int DivFwdByN = 1, DivInvByN = 2, DivBySqrtN = 4;

        /// <summary>
        /// Any orderX and orderY are taken without a check, and the hint is ignored. IPP instead
        /// reports an error for an order outside the range it supports.
        /// </summary>
        public static IppStatus FFTInitAlloc_R_32f(ref IppiFFTSpec_R_32f* spec, int orderX, int orderY, int flag, IppHintAlgorithm hint)
        {
            spec = (IppiFFTSpec_R_32f*)ipp.Malloc(sizeof(IppiFFTSpec_R_32f));
            spec->Width = 1 << orderX;
            spec->Height = 1 << orderY;
            spec->Flag = flag;
            return IppStatus.Ok;
        }

        /// <summary>
        /// A roi with zero or negative width or height is stored as given here, where IPP returns a
        /// size error.
        /// </summary>
        public static IppStatus DFTInitAlloc_R_32f(ref IppiDFTSpec_R_32f* spec, IppiSize roi, int flag, IppHintAlgorithm hint)
        {
            spec = (IppiDFTSpec_R_32f*)ipp.Malloc(sizeof(IppiDFTSpec_R_32f));
            spec->Width = roi.width;
            spec->Height = roi.height;
            spec->Flag = flag;
            return IppStatus.Ok;
        }

        public static IppStatus FFTFree_R_32f(IppiFFTSpec_R_32f* spec) { ipp.Free(spec); return IppStatus.Ok; }
        public static IppStatus DFTFree_R_32f(IppiDFTSpec_R_32f* spec) { ipp.Free(spec); return IppStatus.Ok; }

        /// <summary>The work buffer is not used here; one byte is asked for.</summary>
        public static IppStatus FFTGetBufSize_R_32f(IppiFFTSpec_R_32f* spec, out int size) { size = 1; return IppStatus.Ok; }
        public static IppStatus DFTGetBufSize_R_32f(IppiDFTSpec_R_32f* spec, out int size) { size = 1; return IppStatus.Ok; }

        public static IppStatus FFTFwd_RToPack_32f_C1R(float* src, int srcStep, float* dst, int dstStep, IppiFFTSpec_R_32f* spec, byte* buffer)
        { return Forward(src, srcStep, dst, dstStep, spec->Width, spec->Height, spec->Flag); }

        public static IppStatus FFTFwd_RToPack_32f_C1IR(float* srcDst, int step, IppiFFTSpec_R_32f* spec, byte* buffer)
        { return Forward(srcDst, step, srcDst, step, spec->Width, spec->Height, spec->Flag); }

        public static IppStatus FFTInv_PackToR_32f_C1R(float* src, int srcStep, float* dst, int dstStep, IppiFFTSpec_R_32f* spec, byte* buffer)
        { return Inverse(src, srcStep, dst, dstStep, spec->Width, spec->Height, spec->Flag); }

        public static IppStatus FFTInv_PackToR_32f_C1IR(float* srcDst, int step, IppiFFTSpec_R_32f* spec, byte* buffer)
        { return Inverse(srcDst, step, srcDst, step, spec->Width, spec->Height, spec->Flag); }

        public static IppStatus DFTFwd_RToPack_32f_C1R(float* src, int srcStep, float* dst, int dstStep, IppiDFTSpec_R_32f* spec, byte* buffer)
        { return Forward(src, srcStep, dst, dstStep, spec->Width, spec->Height, spec->Flag); }

        public static IppStatus DFTFwd_RToPack_32f_C1IR(float* srcDst, int step, IppiDFTSpec_R_32f* spec, byte* buffer)
        { return Forward(srcDst, step, srcDst, step, spec->Width, spec->Height, spec->Flag); }

        public static IppStatus DFTInv_PackToR_32f_C1R(float* src, int srcStep, float* dst, int dstStep, IppiDFTSpec_R_32f* spec, byte* buffer)
        { return Inverse(src, srcStep, dst, dstStep, spec->Width, spec->Height, spec->Flag); }

        public static IppStatus DFTInv_PackToR_32f_C1IR(float* srcDst, int step, IppiDFTSpec_R_32f* spec, byte* buffer)
        { return Inverse(srcDst, step, srcDst, step, spec->Width, spec->Height, spec->Flag); }

        /// <summary>Products of two packed spectra, in packed form.</summary>
        public static IppStatus MulPack_32f_C1R(float* src1, int src1Step, float* src2, int src2Step, float* dst, int dstStep, IppiSize roi)
        { return MulPack(src1, src1Step, src2, src2Step, dst, dstStep, roi, false); }

        /// <summary>Products of a packed spectrum with the conjugate of another, in packed form.</summary>
        public static IppStatus MulPackConj_32f_C1R(float* src1, int src1Step, float* src2, int src2Step, float* dst, int dstStep, IppiSize roi)
        { return MulPack(src1, src1Step, src2, src2Step, dst, dstStep, roi, true); }

        /// <summary>Magnitudes |F(v, u)| of a packed spectrum, as a full w x h image.</summary>
        public static IppStatus MagnitudePack_32f_C1R(float* src, int srcStep, float* dst, int dstStep, IppiSize roi)
        {
            double[,] re, im;
            Unpack(src, srcStep, roi.width, roi.height, out re, out im);
            for (int v = 0; v < roi.height; v++)
                for (int u = 0; u < roi.width; u++)
                    F(dst, dstStep, v)[u] = (float)Math.Sqrt(re[v, u] * re[v, u] + im[v, u] * im[v, u]);
            return IppStatus.Ok;
        }

        static double Factor(int flag, int n, bool forward)
        {
            if ((flag & DivBySqrtN) != 0) return 1 / Math.Sqrt(n);
            if ((flag & (forward ? DivFwdByN : DivInvByN)) != 0) return 1.0 / n;
            return 1;
        }

        /// <summary>
        /// Sums are kept in double and rounded to float only when written out, so results can
        /// differ in the last bits from IPP's single-precision transforms.
        /// </summary>
        static IppStatus Forward(float* src, int srcStep, float* dst, int dstStep, int w, int h, int flag)
        {
            double[,] re = new double[h, w], im = new double[h, w];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++) re[y, x] = F(src, srcStep, y)[x];
            Transform2D(re, im, false);
            double k = Factor(flag, w * h, true);
            Pack(re, im, k, dst, dstStep);
            return IppStatus.Ok;
        }

        static IppStatus Inverse(float* src, int srcStep, float* dst, int dstStep, int w, int h, int flag)
        {
            double[,] re, im;
            Unpack(src, srcStep, w, h, out re, out im);
            Transform2D(re, im, true);
            double k = Factor(flag, w * h, false);
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++) F(dst, dstStep, y)[x] = (float)(re[y, x] * k);
            return IppStatus.Ok;
        }

        static void Pack(double[,] re, double[,] im, double k, float* dst, int dstStep)
        {
            int h = re.GetLength(0), w = re.GetLength(1);
            PackColumn(re, im, 0, 0, k, dst, dstStep);
            if (w % 2 == 0 && w > 1)
                PackColumn(re, im, w / 2, w - 1, k, dst, dstStep);
            for (int u = 1; u <= (w - 1) / 2; u++)
                for (int v = 0; v < h; v++) {
                    F(dst, dstStep, v)[2 * u - 1] = (float)(re[v, u] * k);
                    F(dst, dstStep, v)[2 * u] = (float)(im[v, u] * k);
                }
        }

        static void PackColumn(double[,] re, double[,] im, int u, int column, double k, float* dst, int dstStep)
        {
            int h = re.GetLength(0);
            F(dst, dstStep, 0)[column] = (float)(re[0, u] * k);
            for (int v = 1; v <= (h - 1) / 2; v++) {
                F(dst, dstStep, 2 * v - 1)[column] = (float)(re[v, u] * k);
                F(dst, dstStep, 2 * v)[column] = (float)(im[v, u] * k);
            }
            if (h % 2 == 0 && h > 1)
                F(dst, dstStep, h - 1)[column] = (float)(re[h / 2, u] * k);
        }

        static void Unpack(float* src, int srcStep, int w, int h, out double[,] re, out double[,] im)
        {
            re = new double[h, w];
            im = new double[h, w];
            UnpackColumn(src, srcStep, 0, 0, re, im);
            if (w % 2 == 0 && w > 1)
                UnpackColumn(src, srcStep, w - 1, w / 2, re, im);
            for (int u = 1; u <= (w - 1) / 2; u++)
                for (int v = 0; v < h; v++) {
                    re[v, u] = F(src, srcStep, v)[2 * u - 1];
                    im[v, u] = F(src, srcStep, v)[2 * u];
                }
            // The other half is the complex conjugate: F(v, u) = conj F(-v, -u).
            for (int u = w / 2 + 1; u < w; u++)
                for (int v = 0; v < h; v++) {
                    re[v, u] = re[(h - v) % h, w - u];
                    im[v, u] = -im[(h - v) % h, w - u];
                }
        }

        static void UnpackColumn(float* src, int srcStep, int column, int u, double[,] re, double[,] im)
        {
            int h = re.GetLength(0);
            re[0, u] = F(src, srcStep, 0)[column];
            for (int v = 1; v <= (h - 1) / 2; v++) {
                re[v, u] = F(src, srcStep, 2 * v - 1)[column];
                im[v, u] = F(src, srcStep, 2 * v)[column];
                re[h - v, u] = re[v, u];
                im[h - v, u] = -im[v, u];
            }
            if (h % 2 == 0 && h > 1)
                re[h / 2, u] = F(src, srcStep, h - 1)[column];
        }

        static IppStatus MulPack(float* src1, int src1Step, float* src2, int src2Step, float* dst, int dstStep, IppiSize roi, bool conjugate)
        {
            int w = roi.width, h = roi.height;
            double sign = conjugate ? -1 : 1;
            List<int> realColumns = new List<int> { 0 };
            if (w % 2 == 0 && w > 1)
                realColumns.Add(w - 1);
            foreach (int c in realColumns) {
                for (int v = 0; v < h; v++) {
                    bool real = v == 0 || (h % 2 == 0 && v == h - 1);
                    if (real) {
                        F(dst, dstStep, v)[c] = F(src1, src1Step, v)[c] * F(src2, src2Step, v)[c];
                    } else if (v % 2 == 1) {
                        double ar = F(src1, src1Step, v)[c], ai = F(src1, src1Step, v + 1)[c];
                        double br = F(src2, src2Step, v)[c], bi = sign * F(src2, src2Step, v + 1)[c];
                        F(dst, dstStep, v)[c] = (float)(ar * br - ai * bi);
                        F(dst, dstStep, v + 1)[c] = (float)(ar * bi + ai * br);
                    }
                }
            }
            for (int u = 1; u <= (w - 1) / 2; u++)
                for (int v = 0; v < h; v++) {
                    double ar = F(src1, src1Step, v)[2 * u - 1], ai = F(src1, src1Step, v)[2 * u];
                    double br = F(src2, src2Step, v)[2 * u - 1], bi = sign * F(src2, src2Step, v)[2 * u];
                    F(dst, dstStep, v)[2 * u - 1] = (float)(ar * br - ai * bi);
                    F(dst, dstStep, v)[2 * u] = (float)(ar * bi + ai * br);
                }
            return IppStatus.Ok;
        }

        /// <summary>Complex 2D transform in place, rows then columns; the inverse is unscaled.</summary>
        static void Transform2D(double[,] re, double[,] im, bool inverse)
        {
            int h = re.GetLength(0), w = re.GetLength(1);
            double[] r = new double[w], i = new double[w];
            for (int y = 0; y < h; y++) {
                for (int x = 0; x < w; x++) { r[x] = re[y, x]; i[x] = im[y, x]; }
                Transform1D(r, i, inverse);
                for (int x = 0; x < w; x++) { re[y, x] = r[x]; im[y, x] = i[x]; }
            }
            r = new double[h];
            i = new double[h];
            for (int x = 0; x < w; x++) {
                for (int y = 0; y < h; y++) { r[y] = re[y, x]; i[y] = im[y, x]; }
                Transform1D(r, i, inverse);
                for (int y = 0; y < h; y++) { re[y, x] = r[y]; im[y, x] = i[y]; }
            }
        }

        /// <summary>F(k) = sum of f(n) e^(-2 pi i k n / N) (+ for the inverse): radix-2 for powers
        /// of two, the direct sum otherwise.</summary>
        static void Transform1D(double[] re, double[] im, bool inverse)
        {
            int n = re.Length;
            double sign = inverse ? 1 : -1;
            if ((n & (n - 1)) == 0) {
                for (int j = 1, k = 0; j < n; j++) {
                    int bit = n >> 1;
                    for (; (k & bit) != 0; bit >>= 1) k ^= bit;
                    k ^= bit;
                    if (j < k) {
                        double t = re[j]; re[j] = re[k]; re[k] = t;
                        t = im[j]; im[j] = im[k]; im[k] = t;
                    }
                }
                for (int len = 2; len <= n; len <<= 1) {
                    double angle = sign * 2 * Math.PI / len;
                    for (int start = 0; start < n; start += len)
                        for (int j = 0; j < len / 2; j++) {
                            double cr = Math.Cos(angle * j), ci = Math.Sin(angle * j);
                            int a = start + j, b = a + len / 2;
                            double tr = re[b] * cr - im[b] * ci, ti = re[b] * ci + im[b] * cr;
                            re[b] = re[a] - tr; im[b] = im[a] - ti;
                            re[a] += tr; im[a] += ti;
                        }
                }
            } else {
                // For lengths that are not a power of two, every line is a direct O(n²) sum. That
                // gives the same values as IPP's DFT but runs far slower for long lines.
                double[] r = new double[n], i = new double[n];
                for (int k = 0; k < n; k++)
                    for (int j = 0; j < n; j++) {
                        double angle = sign * 2 * Math.PI * ((long)k * j % n) / n;
                        r[k] += re[j] * Math.Cos(angle) - im[j] * Math.Sin(angle);
                        i[k] += re[j] * Math.Sin(angle) + im[j] * Math.Cos(angle);
                    }
                Array.Copy(r, re, n);
                Array.Copy(i, im, n);
            }
        }
    }
}
