// Stand-in for Intel IPP (BRIVONOR.ImageProcessing.Ipp), outside code that is x86-only and not on
// this machine: the types and the functions the image processing library calls, computed in
// managed code with IPP's operand order, rounding and saturation.
using System;

namespace BRIVONOR.ImageProcessing.Ipp
{
    public enum IppStatus
    {
        Ok = 0,
        SizeErr = -6,
    }

    public enum IppiAxis
    {
        Horizontal,
        Vertical,
    }

    public enum IppiInterpolationType
    {
        NearestNeighbor = 1,
        Linear = 2,
    }

    public enum IppRoundMode
    {
        Zero,
        NEAR,
    }

    public enum IppHintAlgorithm
    {
        ippAlgHintNone,
        Fast,
        Default = ippAlgHintNone,
    }

    public enum IppCmpOp
    {
        Less,
        Greater,
    }

    public struct IppiSize
    {
        public int width;
        public int height;

        public IppiSize(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
    }

    public struct IppiRect
    {
        public int x;
        public int y;
        public int width;
        public int height;

        public IppiRect(int x, int y, int width, int height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    public struct IppiPoint
    {
        public int x;
        public int y;

        public IppiPoint(int x, int y)
        {
            this.x = x;
            this.y = y;
        }
    }

    /// <summary>Spec of a real 2D FFT: 2^OrderX by 2^OrderY, and how it scales.</summary>
    public struct IppiFFTSpec_R_32f
    {
        public int Width;
        public int Height;
        public int Flag;
    }

    /// <summary>Spec of a real 2D DFT of any size, and how it scales.</summary>
    public struct IppiDFTSpec_R_32f
    {
        public int Width;
        public int Height;
        public int Flag;
    }
}
