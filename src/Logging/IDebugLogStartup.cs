namespace CA.Core.Logging
{
    /// <summary>
    /// Gives the configuration of the debug log set up at start.
    /// </summary>
    public interface IDebugLogStartup
    {
        IDebugLogConfiguration DebugLogConfiguration { get; }
    }
}
