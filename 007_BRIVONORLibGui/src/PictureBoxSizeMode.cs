namespace BRIVONOR.Lib.Gui
{
    /// <summary>
    /// Describes possible PictureBox modes.
    /// </summary>
    public enum PictureBoxSizeMode
    {
        /// <summary>
        /// The image is displayed in the upper-left corner.
        /// </summary>
        Normal,

        /// <summary>
        /// Stretches the image to fit the client area.
        /// </summary>
        StretchImage,

        /// <summary>
        /// The image is displayed in the center.
        /// </summary>
        CenterImage,

        /// <summary>
        /// Resizes the image to fit the client area, holding the ratio.
        /// </summary>
        Zoom,

        /// <summary>
        /// The image is displayed in the center of the client area; the image keeps its original size.
        /// If the image is too large to fit in the client region, it is zoomed to fit the client area.
        /// </summary>
        CenterImageAndShrinkIfNeeded
    }
}
