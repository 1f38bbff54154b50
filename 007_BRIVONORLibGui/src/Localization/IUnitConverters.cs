using System;

namespace BRIVONOR.Lib.Gui.Localization
{
    /// <summary>
    /// Interface of a unit converter. 
    /// Unit converters calculate unit values to the user's selected unit system.
    /// </summary>
    public interface IUnitConverters
    {
        /// <summary>
        /// Gets or sets the selected unit system converting unit values to after.
        /// </summary>
        UnitSystem SelectedUnitSystem { get; set; }

        /// <summary>
        /// Fires when the selected unit system has changed.
        /// </summary>
        event System.EventHandler UnitConvertersChanged;

        /// <summary>
        /// Returns the converter of the given unit type.
        /// </summary>
        /// <param name="type">The unit type.</param>
        /// <returns>The unit converter.</returns>
        IUnitConverter this[UnitType type] { get; }
    }
}
