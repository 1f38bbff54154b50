namespace BRIVONOR.Lib.Gui
{
    /// <summary>
    /// Describes a scroll bar tracking area instance.
    /// </summary>
    public enum ScrollBarTrackingArea
    {
        /// <summary>
        /// The upper vertical scroll bar tracking area.
        /// </summary>
        UpperVertical,

        /// <summary>
        /// The lower vertical scroll bar tracking area.
        /// </summary>
        LowerVertical,

        /// <summary>
        /// The left horizontal scroll bar tracking area.
        /// </summary>
        LeftHorizontal,

        /// <summary>
        /// The right horizontal scroll bar tracking area.
        /// </summary>
        RightHorizontal
    }
}
