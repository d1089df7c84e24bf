/*
 * Tolerant double comparison and division, and monetary text formatting.
 */
using System.Globalization;
using System;
using Xamarin.Forms;

namespace KnowYourCustomer.Helpers
{
    public static class NumberHelper
    {
        public const double ComparePrecision = 0.00000001;

        #region Extension

        /// <summary>
        /// Double equals with compare precision
        /// </summary>
        public static bool DoubleEquals(this double n1, double n2)
        {
            return Math.Abs(n1 - n2) <= ComparePrecision;
        }

        /// <summary>
        /// A divisor within 1e-8 of zero gives 0; otherwise, for example, 10 / 3 rounds to 3.333
        /// with the default three digits.
        /// </summary>
        public static double DoubleDivide(this double n1, double n2, int digitals = 3)
        {
            if (n2.DoubleEquals(0))
                return 0;

            return System.Math.Round(n1 / n2, digitals);
        }

        /// <summary>
        /// Parses with invariant culture and writes two decimals with no separators, so "1,234.5"
        /// becomes "1234.50"; unparsable text leaves d at 0 and yields "0.00".
        /// </summary>
        public static string FormatMonetaryEdit(this string str)
        {
            if (string.IsNullOrEmpty(str))
                return str;

            decimal d;
            decimal.TryParse(str, NumberStyles.Any, CultureInfo.InvariantCulture, out d);
            return d.ToString("N", CultureInfo.InvariantCulture).Replace(",", string.Empty);
        }

        #endregion
    }
}
