/*
 * Groups a stream of occurrence times into intervals. An occurrence within the hysteresis of the
 * previous one extends the current interval, and a larger gap closes it. Occurrences are expected
 * in time order.
 */
namespace CA.Core.Hysteresis
{
    public class IntervalBuilder : IIntervalBuilder
    {
        // By default a 1 second hysteresis interval is used
        private readonly TimeSpan hysteresis;

        private DateTime? start;

        private DateTime? last;

        public IntervalBuilder()
            : this(new TimeSpan(0, 0, 0, 0, 1000))
        {
        }

        public IntervalBuilder(TimeSpan hysteresis)
        {
            this.hysteresis = hysteresis;
            this.start = null;
            this.last = null;
        }

        public Interval? GetPreviousInterval(DateTime occurrence)
        {
            if (this.start == null)
            {
                this.start = this.last = occurrence;
                return null;
            }
            else if ((occurrence.Subtract(this.last!.Value) > this.hysteresis))
            {
                var result = new Interval(this.start!.Value, this.last!.Value);
                this.start = occurrence;
                this.last = occurrence;
                return result;
            }
            else
            {
                this.last = occurrence;
                return null;
            }
        }

        public bool IsInInterval(DateTime occurrence)
        {
            if (this.start == null || this.last == null)
            {
                return false;
            }

            // The end bound is last plus the hysteresis, because an occurrence up to that time
            // would still extend this interval.
            return this.start <= occurrence && occurrence <= this.last + this.hysteresis;
        }

        public Interval? GetCurrentInterval()
        {
            if (!this.start.HasValue)
            {
                return null;
            }

            return new Interval(this.start.Value, this.last!.Value);
        }
    }
}
