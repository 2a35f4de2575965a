/*
 * Returns the time zone's adjustment rules whose interval overlaps the given time according to
 * TimeInterval. Each rule's end is stretched to the last tick of its end date, so the whole final
 * day counts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CA.Core.Time;

namespace CA.Core.Extensions.System;

public static class TimeZoneInfoExtension
{
    public static IReadOnlyList<TimeZoneInfo.AdjustmentRule> GetOverlappingAdjustmentRules(this TimeZoneInfo timeZoneInfo, DateTime time)
    {
        return timeZoneInfo.GetAdjustmentRules()
                           .Where(rule => new TimeInterval(rule.DateStart, rule.DateEnd.Date.AddTicks(TimeSpan.TicksPerDay - 1)).IsOverlapping(time))
                           .ToList();
    }
}
