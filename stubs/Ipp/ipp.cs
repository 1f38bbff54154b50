// Stand-in for Intel IPP's core functions (see IppTypes.cs).
using System;
using System.Runtime.InteropServices;

namespace BRIVONOR.ImageProcessing.Ipp
{
    public static unsafe class ipp
    {
        public static void* Malloc(int length)
        {
            return (void*)Marshal.AllocHGlobal(Math.Max(1, length));
        }

        /// <summary>Frees memory from ipp.Malloc or ippi.Malloc; null is allowed.</summary>
        public static void Free(void* ptr)
        {
            if (ptr != null)
                Marshal.FreeHGlobal((IntPtr)ptr);
        }

        public static string GetStatusString(IppStatus status)
        {
            return "ippStatus " + status;
        }

        /// <summary>Denormal handling is the CPU's; managed code leaves it as it is.</summary>
        public static IppStatus SetFlushToZero(int value, uint* umask)
        {
            return IppStatus.Ok;
        }

        public static IppStatus SetDenormAreZeros(int value)
        {
            return IppStatus.Ok;
        }
    }
}
