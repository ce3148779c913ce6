using System.Globalization;

namespace MVc2
{
    /// <summary>
    /// Conversions between numbers and text, independent of the system's culture.
    /// </summary>
    public static class MVExpression
    {
        /// <summary>
        /// Reads a number with a decimal point or a decimal comma, e.g. "0.5" or "0,5". Throws a
        /// FormatException if the text is no number.
        /// </summary>
        public static double getDoubleFromString(string s)
        {
            return double.Parse(s.Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Formats a value with a .NET number format such as "G3" or "0.0E00", with a decimal point.
        /// </summary>
        public static string getValueString(double v, string format)
        {
            return v.ToString(format, CultureInfo.InvariantCulture);
        }
    }
}
