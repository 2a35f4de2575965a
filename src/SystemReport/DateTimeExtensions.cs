using CA.Core.Text;
using System;
using System.Globalization;

namespace CA.Core.SystemReport
{
    /// <summary>
    /// Static class for DateTime extension methods.
    /// </summary>
    public static class DateTimeExtensions
    {
        /// <summary>
        /// Formats a date with UTC suffix.
        /// </summary>
        /// <param name="dateTimeUtc">Date time UTC.</param>
        /// <returns>Formatted string.</returns>
        public static string ToUtcString(this DateTime dateTimeUtc)
        {
            // The input is expected to be UTC already. Nothing is converted here, only the suffix
            // is added.
            return Txt.I($"{dateTimeUtc.ToFormattedString()} UTC");
        }

        /// <summary>
        /// Formats a date with both UTC and local time.
        /// </summary>
        /// <param name="dateTimeUtc">Date time UTC.</param>
        /// <returns>Formatted string.</returns>
        public static string ToLocalAndUtcString(this DateTime dateTimeUtc)
        {
            // For example, the result looks like "2014-05-02 07:43:23 (2014-05-02 10:43:23 UTC)".
            // ToLocalTime treats an Unspecified kind as UTC.
            var dateUtc = dateTimeUtc.ToUtcString();

            return Txt.I($"{dateTimeUtc.ToLocalTime().ToFormattedString()} ({dateUtc})");
        }

        /// <summary>
        /// Formats a date using yyyy-MM-dd format.
        /// </summary>
        /// <param name="dateTime">Date time.</param>
        /// <returns>Formatted string.</returns>
        public static string ToDateString(this DateTime dateTime)
        {
            // The pattern is fixed, but the current culture can still change the date separator
            // substitution.
            return dateTime.ToString(@"yyyy-MM-dd", CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Formats a date using yyyy-MM-dd HH:mm:ss format.
        /// </summary>
        /// <param name="dateTime">Date time.</param>
        /// <returns>Formatted string.</returns>
        private static string ToFormattedString(this DateTime dateTime)
        {
            return dateTime.ToString(@"yyyy-MM-dd HH:mm:ss", CultureInfo.CurrentCulture);
        }
    }
}
