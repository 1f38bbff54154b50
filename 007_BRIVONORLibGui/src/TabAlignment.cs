namespace BRIVONOR.Lib.Gui
{
    /// <summary>
    /// Describes what kind of alignment is used in the tab control.
    /// </summary>
    public enum TabAlignment
    {
        /// <summary>
        /// Left is the default value; note the order differs from ColumnAlignment.
        /// </summary>
        Left,
        Right,
        Center,
        Fill
    }
}
