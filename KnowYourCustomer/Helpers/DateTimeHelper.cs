/*
 * Parses and formats day-first dates with the invariant culture, so text round-trips between
 * FormatDate and ToDate whatever the device locale.
 */
using System;
using System.Globalization;

namespace KnowYourCustomer.Helpers
{
    public static class DateTimeHelper
    {
        public const string DefaultFormat = "dd/MM/yyyy";
        public const string DefaultFormatShort = "d/M/yyyy";
        /// <summary>
        /// Upper-cased pattern text (DD/MM/YYYY) for display, not for parsing.
        /// </summary>
        public static string DefaultFormatUpperCase => DefaultFormat.ToUpper();

        public static DateTime ToDate(string str)
        {
            // Both patterns are tried, so zero-padded and unpadded day and month both parse; any
            // other shape, or null or empty text, fails.
            var success = DateTime.TryParseExact(str, new[] { DefaultFormat, DefaultFormatShort },
                CultureInfo.InvariantCulture, DateTimeStyles.None, out var dateTime);
            if (!success)
            {
                // Failure yields ConstantHelper.DateDefault instead of throwing.
                dateTime = ConstantHelper.DateDefault;
            }
            return dateTime;
        }

        public static string FormatDate(this DateTime dateTime)
        {
            return dateTime.ToString(DefaultFormat, CultureInfo.InvariantCulture);
        }
    }
}
