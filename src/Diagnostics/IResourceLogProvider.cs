namespace CA.Core.Diagnostics
{
    using System.Collections.Generic;

    /// <summary>
    /// Gives the <see cref="ResourceMonitor"/> extra lines to log on each pass.
    /// </summary>
    public interface IResourceLogProvider
    {
        /// <summary>
        /// Null, or empty and blank entries, add nothing to the log.
        /// </summary>
        IEnumerable<string> GetLogEntries();
    }
}
