/*
 * Turns a TimeSpan into localized text built from day, hour, minute and second parts, leaving out
 * parts that are zero. It also converts a span to a DateTime and offers Min and Max helpers.
 * ToDescription rounds spans of one second or more to whole seconds and shows shorter spans as
 * hundredths of a second.
 */
using System;
using System.Globalization;
using System.Text;
using CA.Core.Properties;

namespace CA.Core.Extensions.System;

public static class TimeSpanExtension
{
    public static string ToDescription(this TimeSpan duration, string zeroValue = "-")
    {
        // Only an exact zero returns zeroValue. A one-tick span goes down the sub-second path and
        // prints 0 followed by Resources.Seconds.
        if (duration.Equals(TimeSpan.Zero))
        {
            return zeroValue;
        }

        // Rounded as a whole first, so 1:59.6 reads "2 minutes" and not "1 minute 60 seconds".
        if (duration.TotalSeconds >= 1.0)
        {
            duration = TimeSpan.FromSeconds(Math.Round(duration.TotalSeconds));
        }

        var sb = new StringBuilder();
        // Days, Hours and Minutes are component parts, so 1 day 3 hours gives Days 1 and Hours 3.
        // Comparing each part with 1 chooses the singular or plural resource.
        if (duration.Days == 1)
        {
            sb.AppendFormat(CultureInfo.CurrentCulture, Resources.OneDay, duration.Days);
        }
        else if (duration.Days > 1)
        {
            sb.AppendFormat(CultureInfo.CurrentCulture, Resources.NumberOfDays, duration.Days);
        }

        if (duration.Hours == 1)
        {
            sb.AppendFormat(CultureInfo.CurrentCulture, Resources.OneHour, duration.Hours);
        }
        else if (duration.Hours > 1)
        {
            sb.AppendFormat(CultureInfo.CurrentCulture, Resources.NumberOfHours, duration.Hours);
        }

        if (duration.Minutes == 1)
        {
            sb.AppendFormat(CultureInfo.CurrentCulture, Resources.OneMinute, duration.Minutes);
        }
        else if (duration.Minutes > 1)
        {
            sb.AppendFormat(CultureInfo.CurrentCulture, Resources.NumberOfMinutes, duration.Minutes);
        }

        // Only spans under one second keep their milliseconds here. For example, 456 ms rounds to
        // 0.46, and 100 ms gives 0.1.
        if (duration.TotalSeconds < 1.0)
        {
            var rounded = Math.Round(0.001 * duration.Milliseconds, 2);

            //We don't have the last .1 second in the localizable strings.
            if (rounded == 0.10)
            {
                // Concatenating the double with the resource string formats the number using the
                // current culture.
                sb.Append(rounded + Resources.OneSecond);
            }
            else
            {
                sb.Append(rounded + Resources.Seconds);
            }
        }
        else
        {
            // After the earlier rounding, Milliseconds is 0 on this path. For example, 65.4 s
            // became 65 s, which is 1 minute and 5 seconds; a seconds part of 0 appends nothing.
            var roundedSeconds = (int) Math.Round(duration.Seconds + 0.001 * duration.Milliseconds, 0);
            if (roundedSeconds == 1)
            {
                sb.Append(roundedSeconds + Resources.OneSecond);
            }
            else if (roundedSeconds > 1)
            {
                sb.Append(roundedSeconds + Resources.Seconds);
            }
        }

        return sb.ToString()
                 .Trim();
    }

    /// <summary>
    /// Adds the span to DateTime.MinValue, so a span of one day gives the second day of year 1. A
    /// negative span throws ArgumentOutOfRangeException.
    /// </summary>
    public static DateTime ToDateTime(this TimeSpan timeSpan) => DateTime.MinValue + timeSpan;

    public static TimeSpan Min(this TimeSpan timeSpan, TimeSpan maxTimeSpan) => timeSpan < maxTimeSpan
                                                                                    ? timeSpan
                                                                                    : maxTimeSpan;

    public static TimeSpan Max(this TimeSpan timeSpan, TimeSpan minTimeSpan) => timeSpan > minTimeSpan
                                                                                    ? timeSpan
                                                                                    : minTimeSpan;
}
