/*
 * Holds a start and an end time; nothing here checks that Start comes before End.
 */
namespace CA.Core.Hysteresis
{
    public class Interval
    {
        public Interval(DateTime start, DateTime end)
        {
            this.Start = start;
            this.End = end;
        }

        public DateTime Start { get; set; }

        public DateTime End { get; set; }
    }
}
