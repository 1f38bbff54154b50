namespace BRIVONOR.Lib.Gui
{
    /// <summary>
    /// Describes how tabs are colored.
    /// </summary>
    public enum TabColorStyle
    {
        /// <summary>
        /// TabPageBackColor is the default value of an unset field.
        /// </summary>
        TabPageBackColor,
        Solid,
        Gradient
    }
}
