using System;
using System.Globalization;

namespace CA.Core.Extensions.System;

public static class DateTimeExtensions
{
    public static bool IsKindSpecified(this DateTime dateTime) => dateTime.Kind != DateTimeKind.Unspecified;

    public static bool IsUtc(this DateTime dateTime) => dateTime.Kind == DateTimeKind.Utc;

    /// <summary>
    /// Converts the value of the current System.DateTime object to its detailed string
    /// representation, using the formatting conventions of the invariant culture.
    /// </summary>
    /// <param name="dateTime">DateTime to convert.</param>
    /// <returns>A detailed string representation of the value of the current System.DateTime object.</returns>
    /// <remarks>This method is used by the event serializer, please consider if there is a method already implemented for the output you need.</remarks>
    public static string ToDetailedString(this DateTime dateTime) => dateTime.ToString("yyyy-MM-dd HH:mm:ss.fffffff", CultureInfo.InvariantCulture);

    /// <summary>
    /// One fractional digit gives tenths of a second, with no date part.
    /// </summary>
    public static string ToDetailedTimeString(this DateTime dateTime) => dateTime.ToString("HH:mm:ss.f", CultureInfo.InvariantCulture);

    /// <summary>
    /// A null on either side makes the lifted comparison false, so the else branch returns the
    /// other value. Null ignores a missing bound and comes back only when both are null.
    /// </summary>
    public static DateTime? Min(this DateTime? dateTime, DateTime? maxDateTime) => (dateTime < maxDateTime)
                                                                                       ? dateTime ?? maxDateTime
                                                                                       : maxDateTime ?? dateTime;

    /// <summary>
    /// Same null handling as Min: a single null loses to the other value.
    /// </summary>
    public static DateTime? Max(this DateTime? dateTime, DateTime? minDateTime) => (dateTime > minDateTime)
                                                                                       ? dateTime ?? minDateTime
                                                                                       : minDateTime ?? dateTime;
}
