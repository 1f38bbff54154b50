namespace BRIVONOR.Lib.Gui.Localization
{
    /// <summary>
    /// Describes an unit type.
    /// </summary>
    public enum UnitType
    {
        /// <summary>
        /// None is the default value of an unset field of this type.
        /// </summary>
        None,
        LengthMeter,
        LengthMilliMeter
    }
}
