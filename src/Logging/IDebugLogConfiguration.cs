namespace CA.Core.Logging
{
    /// <summary>
    /// The settings of the debug log file.
    /// </summary>
    public interface IDebugLogConfiguration
    {
        void UpdateMaximumFileSize(string newMaximumFileSize);

        void UpdateThreshold(string newThreshold);

        void UpdateMaximumHistoryFileAmount(string newMaximumHistoryFileAmount);

        void Activate();

        bool IsUsingCustomFile();
    }
}
