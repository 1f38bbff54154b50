/*
 * Bit flags naming layout steps; combine them with bitwise OR.
 */
using System;

namespace BRIVONOR.Lib.Gui
{
    [Flags]
    public enum DebugBreakCondition
    {
        None            = 0x00000000,
        GetMinWidth     = 0x00000001,
        GetMinHeight    = 0x00000002,
        SetBounds       = 0x00000004,
        /// <summary>
        /// Sets the eight low bits, so it includes every flag above.
        /// </summary>
        All             = 0x000000FF
    }
}
