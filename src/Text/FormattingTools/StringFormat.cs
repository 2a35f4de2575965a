/*
 * Wraps string.Format with a fixed culture: CurrentCulture follows the thread's settings, so 1.5
 * may print as "1,5", while InvariantCulture gives "1.5".
 */
using System.Globalization;

namespace CA.Core.Text.FormattingTools
{
    public static class StringFormat
    {
        public static string CurrentCulture(string format, params object[] args)
        {
            return string.Format(CultureInfo.CurrentCulture, format, args);
        }

        public static string InvariantCulture(string format, params object[] args)
        {
            return string.Format(CultureInfo.InvariantCulture, format, args);
        }
    }
}
