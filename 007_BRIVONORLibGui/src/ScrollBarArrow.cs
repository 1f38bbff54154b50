namespace BRIVONOR.Lib.Gui
{
    /// <summary>
    /// Describes a scroll bar arrow instance.
    /// </summary>
    public enum ScrollBarArrow
    {
        /// <summary>
        /// Vertical up arrow.
        /// </summary>
        Up = 1,

        /// <summary>
        /// Vertical down arrow.
        /// </summary>
        Down = 2,

        /// <summary>
        /// Horizontal left arrow.
        /// </summary>
        Left = 3,

        /// <summary>
        /// Horizontal right arrow.
        /// </summary>
        Right = 4
    }
}
