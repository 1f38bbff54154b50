using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace BRIVONOR.Lib.Win32
{
    /// <summary>
    /// Window messages.
    /// </summary>
    public enum WM : uint
    {
        SETCURSOR = 0x0020,
        NCCALCSIZE = 0x0083,
        NCHITTEST = 0x0084,
        NCPAINT = 0x0085,
        NCACTIVATE = 0x0086,
        NCLBUTTONDOWN = 0x00A1,
        NCLBUTTONUP = 0x00A2,
        NCLBUTTONDBLCLK = 0x00A3,
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct RECT
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;

        public int Width
        {
            get { return Right - Left; }
        }

        public int Height
        {
            get { return Bottom - Top; }
        }

        public Rectangle ToRectangle()
        {
            return Rectangle.FromLTRB(Left, Top, Right, Bottom);
        }

        public static explicit operator Rectangle(RECT r)
        {
            return r.ToRectangle();
        }

        public static explicit operator RECT(Rectangle r)
        {
            RECT result;
            result.Left = r.Left;
            result.Top = r.Top;
            result.Right = r.Right;
            result.Bottom = r.Bottom;
            return result;
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct NCCALCSIZE_PARAMS
    {
        public RECT r1;
        public RECT r2;
        public RECT r3;
        public IntPtr lppos;
    }

    /// <summary>
    /// SetWindowPos flags.
    /// </summary>
    [Flags]
    public enum SWP : uint
    {
        NOSIZE = 0x0001,
        NOMOVE = 0x0002,
        NOZORDER = 0x0004,
        NOACTIVATE = 0x0010,
        DRAWFRAME = 0x0020,
        NOOWNERZORDER = 0x0200,
        NOREPOSITION = 0x0200,
    }

    /// <summary>
    /// keybd_event flags.
    /// </summary>
    [Flags]
    public enum KeyEventF : uint
    {
        None = 0x0000,
        KeyUp = 0x0002,
    }
}
