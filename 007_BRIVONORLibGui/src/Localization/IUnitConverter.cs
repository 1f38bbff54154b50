namespace BRIVONOR.Lib.Gui.Localization
{
    /// <summary>
    /// Describes an unit converter.
    /// </summary>
    public interface IUnitConverter
    {
        /// <summary>
        /// Returns the conversion factor
        /// </summary>
        double Factor { get; }

        /// <summary>
        /// Returns the symbol of the converted unit.
        /// </summary>
        string Unit { get; }

        /// <summary>
        /// Converts the source value to user (metric or something else) format.
        /// </summary>
        /// <param name="value">The SI value.</param>
        /// <returns>The user value.</returns>
        double ToUser(int value);

        /// <summary>
        /// Converts the source value to user (metric or something else) format.
        /// </summary>
        /// <param name="value">The SI value.</param>
        /// <returns>The user value.</returns>
        double ToUser(uint value);

        /// <summary>
        /// Converts the source value to user (metric or something else) format.
        /// </summary>
        /// <param name="value">The SI value.</param>
        /// <returns>The user value.</returns>
        double ToUser(double value);

        /// <summary>
        /// Converts the user value to SI format.
        /// </summary>
        /// <param name="value">The user value.</param>
        /// <returns>The SI value.</returns>
        double ToSI(int value);

        /// <summary>
        /// Converts the user value to SI format.
        /// </summary>
        /// <param name="value">The user value.</param>
        /// <returns>The SI value.</returns>
        double ToSI(uint value);

        /// <summary>
        /// Converts the user value to SI format.
        /// </summary>
        /// <param name="value">The user value.</param>
        /// <returns>The SI value.</returns>
        double ToSI(double value);

        /// <summary>
        /// Converts the source value to a user friendly string.
        /// </summary>
        /// <param name="value">The SI value.</param>
        /// <returns>A user string.</returns>
        string ToUserString(int value, string format);

        /// <summary>
        /// Converts the source value to a user friendly string.
        /// </summary>
        /// <param name="value">The SI value.</param>
        /// <returns>A user string.</returns>
        string ToUserString(uint value, string format);

        /// <summary>
        /// Converts the source value to a user friendly string.
        /// </summary>
        /// <param name="value">The SI value.</param>
        /// <returns>A user string.</returns>
        string ToUserString(double value, string format);
    }
}
