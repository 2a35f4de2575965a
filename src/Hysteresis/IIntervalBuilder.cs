namespace CA.Core.Hysteresis
{
    /// <summary>
    /// Merges occurrences, given in ascending time order, into intervals with hysteresis.
    /// </summary>
    public interface IIntervalBuilder
    {
        Interval? GetPreviousInterval(DateTime occurrence);

        bool IsInInterval(DateTime occurrence);

        Interval? GetCurrentInterval();
    }
}
