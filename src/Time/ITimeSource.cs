/*
 * Time abstraction exposing the local time zone, local and UTC current time, and a cancellable
 * delay.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace CA.Core.Time
{
    public interface ITimeSource
    {
        TimeZoneInfo LocalTimeZoneInfo { get; }

        DateTime Now { get; }

        DateTime UtcNow { get; }

        Task DelayAsync(TimeSpan dueTime, CancellationToken ct);
    }
}
