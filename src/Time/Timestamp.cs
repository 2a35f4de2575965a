namespace CA.Core.Time
{
    using System;
    using System.Diagnostics;

    /// <summary>
    /// A point on a monotonic clock (<see cref="Stopwatch"/>): the difference of two timestamps is the
    /// time elapsed between them, whatever happens to the wall clock meanwhile.
    /// </summary>
    public readonly struct Timestamp
    {
        private readonly long ticks;

        private Timestamp(long ticks)
        {
            this.ticks = ticks;
        }

        /// <summary>Gets the current point on the monotonic clock.</summary>
        /// <returns>A <see cref="Timestamp" /> instance.</returns>
        public static Timestamp Now() => new Timestamp(Stopwatch.GetTimestamp());

        public static TimeSpan operator -(Timestamp later, Timestamp earlier) =>
            TimeSpan.FromTicks((long)((later.ticks - earlier.ticks) * ((double)TimeSpan.TicksPerSecond / Stopwatch.Frequency)));
    }
}
