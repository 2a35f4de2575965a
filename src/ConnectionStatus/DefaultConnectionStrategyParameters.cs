namespace CA.Core.ConnectionStatus
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;
    using CA.Core.StatusMonitor;

    /// <summary>
    /// Groups all parameters of the <see cref="DefaultConnectionStrategy"/>.
    /// </summary>
    public class DefaultConnectionStrategyParameters
    {
        /// <summary>
        /// Creates a new instance of the <see cref="DefaultConnectionStrategyParameters"/> class.
        /// </summary>
        /// <param name="statusMonitors">The status monitors.</param>
        /// <param name="repairActionAsync">Async action to execute if the connection failed while its being repaired.</param>
        /// <param name="monitorErrorAction">Action to execute when an error state is present.</param>
        /// <param name="restartMinDelay">Minimum delay to wait on the resume state.</param>
        /// <param name="restartMaxDelay">Maximum delay to wait on the resume state.</param>
        public DefaultConnectionStrategyParameters(
            IEnumerable<IStatusMonitor> statusMonitors,
            Func<CancellationToken, Task> repairActionAsync = null,
            Action<IEnumerable<IStatusMonitor>> monitorErrorAction = null,
            TimeSpan? restartMinDelay = null,
            TimeSpan? restartMaxDelay = null)
        {
            // The sequence is stored as given and is re-enumerated on every status check. A lazy
            // sequence is re-run each time.
            this.StatusMonitors = statusMonitors;
            this.RepairActionAsync = repairActionAsync;
            this.MonitorErrorAction = monitorErrorAction;
            // Defaults are 5 and 5.5 minutes. Min must not exceed max, or the random pause throws.
            this.RestartMinDelay = restartMinDelay ?? TimeSpan.FromMinutes(5.0);
            this.RestartMaxDelay = restartMaxDelay ?? TimeSpan.FromMinutes(5.5);
        }

        /// <summary>
        /// Gets the status monitors used by the connection strategy.
        /// </summary>
        public IEnumerable<IStatusMonitor> StatusMonitors { get; private set; }

        /// <summary>
        /// Gets the repair action.
        /// </summary>
        public Func<CancellationToken, Task> RepairActionAsync { get; private set; }

        /// <summary>
        /// Gets the monitor error action executed when an error is detected.
        /// </summary>
        public Action<IEnumerable<IStatusMonitor>> MonitorErrorAction { get; private set; }

        /// <summary>
        /// Gets the minimum delay on the resume state.
        /// </summary>
        public TimeSpan RestartMinDelay { get; private set; }

        /// <summary>
        /// Gets the maximum delay on the resume state.
        /// </summary>
        public TimeSpan RestartMaxDelay { get; private set; }
    }
}
