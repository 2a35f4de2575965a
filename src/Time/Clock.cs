namespace CA.Core.Time
{
    using System;

    /// <content>
    /// This class implements <see cref="IClock" />.
    /// </content>
    public class Clock : IClock
    {
        /// <summary>Gets the current date and time.</summary>
        /// <returns>A <see cref="Timestamp" /> instance.</returns>
        public Timestamp GetCurrentTime() => Timestamp.Now();

        /// <summary>Gets the current universal time, or UTC.</summary>
        /// <returns>A <see cref="DateTime" /> instance in UTC.</returns>
        public DateTime GetCurrentUtcTime() => DateTime.UtcNow;

        /// <summary>Gets the local time zone's current date and time.</summary>
        /// <returns>A <see cref="DateTime" /> instance in the local time zone.</returns>
        public DateTime GetCurrentLocalTime() => DateTime.Now;
    }
}
