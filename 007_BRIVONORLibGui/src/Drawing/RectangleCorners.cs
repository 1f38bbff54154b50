/*
 * Bit flags with one bit per rectangle corner, combinable with bitwise OR.
 */
using System;

namespace BRIVONOR.Lib.Gui.Drawing
{
    [Flags]
    public enum RectangleCorners
    {
        None = 0x0,
        TopLeft = 0x1,
        TopRight = 0x2,
        BottomLeft = 0x4,
        BottomRight = 0x8,
        /// <summary>
        /// Equals 0xF, every corner set.
        /// </summary>
        All = TopLeft | TopRight | BottomLeft | BottomRight
    }
}
