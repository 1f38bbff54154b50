namespace BRIVONOR.Lib.Gui
{
    /// <summary>
    /// Describes how the control should be aligned in a block element column.
    /// </summary>
    public enum ColumnAlignment
    {
        /// <summary>
        /// Left is the default value of an unset field of this type.
        /// </summary>
        Left,
        Center,
        Right,
        Fill
    }
}
