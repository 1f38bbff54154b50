namespace BRIVONOR.Lib.Gui.Localization
{
    /// <summary>
    /// Describes on of the possible unit systems like SI or imperial.
    /// </summary>
    public enum UnitSystem
    {
        /// <summary>
        /// Metric is the default value, so an unset field selects metric.
        /// </summary>
        Metric,     // SI
        Imperial    // imperial
    }
}
