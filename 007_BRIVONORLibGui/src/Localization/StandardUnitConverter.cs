/*
 * Converts numbers between a base value and a user-facing value with one fixed factor, and formats
 * user values followed by a unit string. ToUser multiplies by the factor and ToSI divides by it,
 * so the two undo each other for any nonzero factor.
 */
namespace BRIVONOR.Lib.Gui.Localization
{
    public class StandardUnitConverter : IUnitConverter
    {
        readonly double mFactor;
        readonly string mUnit;

        public StandardUnitConverter(double factor, string unit)
        {
            mFactor = factor;
            mUnit   = unit;
        }

        public double Factor
        {
            get { return mFactor; }
        }

        public string Unit
        {
            get { return mUnit; }
        }

        /// <summary>
        /// For example, with factor 1000, ToUser(2) returns 2000 and ToSI(2000) returns 2.
        /// </summary>
        public double ToUser(int value)
        {
            return mFactor * value;
        }

        public double ToUser(uint value)
        {
            return mFactor * value;
        }

        public double ToUser(double value)
        {
            return mFactor * value;
        }

        /// <summary>
        /// Because this is double division, a factor of zero gives infinity, or NaN for an input of
        /// zero, and no exception is thrown.
        /// </summary>
        public double ToSI(int value)
        {
            return value / mFactor;
        }

        public double ToSI(uint value)
        {
            return value / mFactor;
        }

        public double ToSI(double value)
        {
            return value / mFactor;
        }

        /// <summary>
        /// A null format uses the default number text; otherwise the format is placed inside the
        /// composite format. With factor 1000, unit "mm", value 2 and format "F1", the result is
        /// "2000.0 mm" under a culture that uses a period as decimal separator.
        /// </summary>
        public string ToUserString(int value, string format)
        {
            double self    = ToUser(value);
            string formstr = (format == null)
                             ? "{0} {1}"
                             : "{0:" + format + "} {1}";
            return string.Format(formstr, self, mUnit);
        }
        public string ToUserString(uint value, string format)
        {
            double self    = ToUser(value);
            string formstr = (format == null)
                             ? "{0} {1}"
                             : "{0:" + format + "} {1}";
            return string.Format(formstr, self, mUnit);
        }
        public string ToUserString(double value, string format)
        {
            double self    = ToUser(value);
            string formstr = (format == null)
                             ? "{0} {1}"
                             : "{0:" + format + "} {1}";
            return string.Format(formstr, self, mUnit);
        }
    }
}
