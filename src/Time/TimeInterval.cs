namespace CA.Core.Time
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// A span of time from <see cref="StartTime" /> to <see cref="EndTime" />, both ends included.
    /// </summary>
    public class TimeInterval
    {
        public TimeInterval(DateTime startTime, DateTime endTime)
        {
            StartTime = startTime;
            EndTime = endTime;
        }

        public DateTime StartTime { get; }

        public DateTime EndTime { get; }

        public TimeSpan TimeSpan => EndTime - StartTime;

        public bool IsOverlapping(DateTime time) => StartTime <= time && time <= EndTime;

        public bool IsOverlapping(TimeInterval other) => StartTime <= other.EndTime && other.StartTime <= EndTime;

        /// <summary>
        /// The share (0 to 1) of this interval that <paramref name="other" /> covers. An interval of
        /// no length counts as fully covered when it lies within the other.
        /// </summary>
        public double GetPercentageCoverage(TimeInterval other)
        {
            var start = StartTime > other.StartTime ? StartTime : other.StartTime;
            var end = EndTime < other.EndTime ? EndTime : other.EndTime;

            if (end < start)
            {
                return 0;
            }

            return TimeSpan.Ticks <= 0 ? 1 : (double)(end - start).Ticks / TimeSpan.Ticks;
        }

        /// <summary>
        /// The parts of this interval that none of <paramref name="others" /> covers, in time order.
        /// </summary>
        public IEnumerable<TimeInterval> GetDifference(IEnumerable<TimeInterval> others)
        {
            var gaps = new List<TimeInterval>();
            var start = StartTime;

            foreach (var other in others.Where(IsOverlapping).OrderBy(o => o.StartTime))
            {
                if (other.StartTime > start)
                {
                    gaps.Add(new TimeInterval(start, other.StartTime));
                }

                if (other.EndTime > start)
                {
                    start = other.EndTime;
                }
            }

            if (start < EndTime)
            {
                gaps.Add(new TimeInterval(start, EndTime));
            }

            return gaps;
        }

        public override bool Equals(object obj)
        {
            return obj is TimeInterval other && StartTime == other.StartTime && EndTime == other.EndTime;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(StartTime, EndTime);
        }
    }
}
