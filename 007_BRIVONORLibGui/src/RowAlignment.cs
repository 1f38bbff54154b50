namespace BRIVONOR.Lib.Gui
{
    /// <summary>
    /// Describes how the control should be aligned in a block element row.
    /// </summary>
    public enum RowAlignment
    {
        /// <summary>
        /// Top is the default value of an unset field of this type.
        /// </summary>
        Top,
        Center,
        Bottom,
        Fill
    } 
}
