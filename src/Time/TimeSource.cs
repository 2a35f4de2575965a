using System;
using System.Threading;
using System.Threading.Tasks;

namespace CA.Core.Time
{
    /// <summary>
    /// The real clock, local time zone and delays behind <see cref="ITimeSource"/>.
    /// </summary>
    public class TimeSource : ITimeSource
    {
        public TimeZoneInfo LocalTimeZoneInfo => TimeZoneInfo.Local;

        public DateTime Now => DateTime.Now;

        public DateTime UtcNow => DateTime.UtcNow;

        public Task DelayAsync(TimeSpan dueTime, CancellationToken ct) => Task.Delay(dueTime, ct);
    }
}
