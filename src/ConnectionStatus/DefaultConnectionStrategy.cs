namespace CA.Core.ConnectionStatus
{
    using Telvonex.Core.Contracts;
    using Telvonex.Core.Logging;
    using CA.Core.Time;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using CA.Core.Text;
    using CA.Core.StatusMonitor;

    /// <summary>
    /// Strategy to determine when a connection is ready to use.
    /// Its useful when a system is composed of different monitors, and we need
    /// to wait until all of them are ready or wait until we get a failure from any of them.
    /// </summary>
    public class DefaultConnectionStrategy : IDefaultConnectionStrategy
    {
        private readonly ILog log = Log.Create();
        private readonly ITimeSource timeSource;
        private readonly IEnumerable<IStatusMonitor> statusMonitors;
        private readonly Func<CancellationToken, Task> repairActionAsync;
        private readonly Action<IEnumerable<IStatusMonitor>> monitorErrorAction;
        private readonly TimeSpan restartMinDelay;
        private readonly TimeSpan restartMaxDelay;
        private readonly Random random = new Random();

        /// <summary>
        /// Holds the escalation level shared between WaitUntilReadyAsync and the Report methods,
        /// which may run on different threads.
        /// </summary>
        private readonly Synchronized<ReconnectAction> nextReconnectAction;

        /// <summary>
        /// Levels only rise on failure: FirstConnection, Retry, Refresh, Repair, then
        /// PauseAndRefresh repeatedly. A successful start drops back to Retry, never to
        /// FirstConnection.
        /// </summary>
        enum ReconnectAction
        {
            /// <summary>
            /// The first attempt we wait until all monitors becomes ok
            /// </summary>
            FirstConnection = 0,

            /// <summary>
            /// All subsequents attempts it start waiting until all monitors become ok.
            /// </summary>
            Retry = 1,

            /// <summary>
            /// The third attempt we try refreshing the monitors before waiting.
            /// </summary>
            Refresh = 2,

            /// <summary>
            /// On the fourth attempt we execute repair and them refresh the monitors before waiting.
            /// </summary>
            Repair = 3,
            /// <summary>
            /// On subsequent attempts we pause for a random time and then refresh the monitors before waiting.
            /// </summary>
            PauseAndRefresh = 4,
        }

        /// <summary>
        /// Creates a new instance of the ConnectStrategy.
        /// </summary>
        /// <param name="timeSource">TimeSource.</param>
        /// <param name="parameters">The connection strategy parameters.</param>
        public DefaultConnectionStrategy(ITimeSource timeSource, DefaultConnectionStrategyParameters parameters)
        {
            log.Debug("Constructing");
            this.timeSource = timeSource;
            this.statusMonitors = parameters.StatusMonitors;
            this.repairActionAsync = parameters.RepairActionAsync;
            this.monitorErrorAction = parameters.MonitorErrorAction;
            this.restartMinDelay = parameters.RestartMinDelay;
            this.restartMaxDelay = parameters.RestartMaxDelay;
            nextReconnectAction = new Synchronized<ReconnectAction>(ReconnectAction.FirstConnection);
        }

        /// <summary>Waits until ready. On each attempt it uses a different strategy:</summary>
        /// <param name="timeout">The timeout.</param>
        /// <param name="ct">cancellation token to send the cancel request</param>
        /// <remarks>Strategies:
        /// 1. Wait until all monitors become ok, (first connection)
        /// 2. Before wait, refresh monitors that are with error, (next attempts)
        /// 3. Before wait, refresh all monitors,
        /// 4. Before wait, execute repair and refresh all monitors
        /// 5. Pause a random period, then execute refresh all monitors
        /// 
        /// Do not allow a next level strategy to be executed before the previous finishes.
        /// </remarks>
        public Task WaitUntilReadyAsync(TimeSpan timeout, CancellationToken ct)
        {
            log.Debug("Waiting for monitors ready");
            // The level is read once, so a Report call during the wait affects only the next
            // attempt.
            var action = nextReconnectAction.Value;
            switch (action)
            {
                case ReconnectAction.FirstConnection:
                    return WaitUntilReadyFirstConnectionAsync(timeout, ct);
                case ReconnectAction.Retry:
                    return WaitUntilReadyRetryAsync(timeout, ct);
                case ReconnectAction.Refresh:
                    return WaitUntilReadyRefreshAsync(timeout, ct);
                case ReconnectAction.Repair:
                    return WaitUntilReadyRepairAsync(timeout, ct);
                case ReconnectAction.PauseAndRefresh:
                    return WaitUntilReadyPauseAndRefreshAsync(timeout, ct);
                default:
                    throw Asserter.FailException("Unexpected state: {0}", action);
            }
        }

        /// <summary>
        /// Informs that the start was okay
        /// </summary>
        public void ReportStartOkay()
        {
            log.Debug("Report start okay");
            // After any success, the next wait starts again at the lightest level.
            nextReconnectAction.Value = ReconnectAction.Retry;
        }

        /// <summary>
        /// Informs that the start failed
        /// </summary>
        public void ReportStartFailure()
        {
            log.Debug("Report start failure");
            var nextAction = GetNextLevelReconnectionAction(nextReconnectAction.Value);
            log.Debug($"Next reconnect action: {nextAction}");
            nextReconnectAction.Value = nextAction;
        }

        private static ReconnectAction GetNextLevelReconnectionAction(ReconnectAction currentAction)
        {
            switch (currentAction)
            {
                case ReconnectAction.FirstConnection:
                    return ReconnectAction.Retry;
                case ReconnectAction.Retry:
                    return ReconnectAction.Refresh;
                case ReconnectAction.Refresh:
                    return ReconnectAction.Repair;
                case ReconnectAction.Repair:
                    return ReconnectAction.PauseAndRefresh;
                case ReconnectAction.PauseAndRefresh:
                    // Tried all alternatives, but none was successful, retry only the pause and refresh.
                    return ReconnectAction.PauseAndRefresh;
                default:
                    throw Asserter.FailException("Unexpected state: {0}", currentAction);
            }
        }

        private async Task RefreshErrorMonitorsAsync(CancellationToken ct)
        {
            // Filtering is lazy. The status is read when RefreshMonitorsAsync enumerates the
            // sequence.
            await RefreshMonitorsAsync(statusMonitors.Where(monitor => monitor.Status == MonitorStatus.Error), ct);
        }

        private static async Task RefreshMonitorsAsync(IEnumerable<IStatusMonitor> monitors, CancellationToken ct)
        {
            // Evaluate forces the sequence, so every refresh starts before WhenAll awaits them
            // together.
            await Task.WhenAll(monitors.Select(monitor => monitor.RefreshAsync(ct)).Evaluate());
        }

        private List<IStatusMonitor> GetMonitorsWithError()
        {
            return statusMonitors.Where(statusMonitor => statusMonitor.Status == MonitorStatus.Error).ToList();
        }

        private async Task WaitUntilReadyFirstConnectionAsync(TimeSpan timeout, CancellationToken ct)
        {
            log.Debug("Connect strategy = first connection");
            // The first attempt only waits; refreshing starts with the next attempts.
            ExecuteMonitorErrorActionIfNecessary();
            await WaitForAllMonitorsOkAsync(timeout, ct);
        }

        private async Task WaitUntilReadyRetryAsync(TimeSpan timeout, CancellationToken ct)
        {
            log.Debug("Connect strategy = retry");
            await RefreshErrorMonitorsAsync(ct);
            ExecuteMonitorErrorActionIfNecessary();
            await WaitForAllMonitorsOkAsync(timeout, ct);
        }

        private async Task WaitUntilReadyRefreshAsync(TimeSpan timeout, CancellationToken ct)
        {
            log.Debug("Connect strategy = refresh");
            await RefreshMonitorsAsync(statusMonitors, ct);
            ExecuteMonitorErrorActionIfNecessary();
            await WaitForAllMonitorsOkAsync(timeout, ct);
        }

        private async Task WaitUntilReadyRepairAsync(TimeSpan timeout, CancellationToken ct)
        {
            log.Debug("Connect strategy = repair");
            // Without a repair action, this level behaves like Refresh.
            if (repairActionAsync != null)
            {
                await repairActionAsync(ct);
            }

            await RefreshMonitorsAsync(statusMonitors, ct);
            ExecuteMonitorErrorActionIfNecessary();
            await WaitForAllMonitorsOkAsync(timeout, ct);
        }

        private async Task WaitUntilReadyPauseAndRefreshAsync(TimeSpan timeout, CancellationToken ct)
        {
            // The default is a pause between 5 and 5.5 minutes, which spreads out reconnects.
            // Random.Next excludes its upper bound and throws if min exceeds max. The cast to int
            // limits the delay to about 24.8 days.
            var pauseTimeout = TimeSpan.FromMilliseconds(random.Next((int)restartMinDelay.TotalMilliseconds, (int)restartMaxDelay.TotalMilliseconds));
            log.Debug("Connect strategy = pause and refresh, delay: {0} ", pauseTimeout);
            // The pause is cut short by ct but not by timeout.
            await timeSource.DelayAsync(pauseTimeout, ct);
            await RefreshMonitorsAsync(statusMonitors, ct);
            ExecuteMonitorErrorActionIfNecessary();
            await WaitForAllMonitorsOkAsync(timeout, ct);
        }

        private void ExecuteMonitorErrorActionIfNecessary()
        {
            if (monitorErrorAction != null)
            {
                var errorMonitors = GetMonitorsWithError();
                if (errorMonitors.Any())
                {
                    LogMonitorsWithErrors(errorMonitors);
                    // Called with a fresh list of the monitors currently in error, after the
                    // refresh and before waiting.
                    monitorErrorAction(errorMonitors);
                }
            }
        }

        private void LogMonitorsWithErrors(IReadOnlyList<IStatusMonitor> errorMonitors)
        {
            IEnumerable<string> messageToLog = errorMonitors.Convert(m => m.ToString()).OrderBy(s => s);
            log.Info(Txt.I($"Error reported from {errorMonitors.Count} monitors:\n\t", $"{string.Join("\n\t", messageToLog)}"));
        }

        private async Task WaitForAllMonitorsOkAsync(TimeSpan timeout, CancellationToken ct)
        {
            // The internal timeout and the caller's token are linked, so either one stops
            // WaitForOkAsync.
            using (CancellationTokenSource cts = new CancellationTokenSource(timeout))
            using (CancellationTokenSource linkedCts = CancellationTokenSource.CreateLinkedTokenSource(cts.Token, ct))
            {
                try
                {
                    while (true)
                    {
                        // access again list of monitors on each loop iteration, because some monitors
                        // may need to refresh their status after being marked as error.
                        var monitorsWithError = GetMonitorsWithError();
                        if (!monitorsWithError.Any())
                        {
                            break;
                        }

                        // The loop waits for the monitors in error at this moment, then checks all
                        // monitors again, because one may fall back into error meanwhile.
                        await Task.WhenAll(monitorsWithError.Select(monitor => monitor.WaitForOkAsync(linkedCts.Token)).Evaluate());
                    }
                }
                catch (OperationCanceledException)
                {
                    // Reaching the timeout returns normally without an error. Callers must check
                    // monitor status themselves to tell success from timeout.
                    if (cts.IsCancellationRequested)
                    {
                        log.Info("Wait cancelled by internal token.");
                        return;
                    }

                    // If neither token requested the cancellation, the exception is swallowed and
                    // the method returns.
                    if (ct.IsCancellationRequested)
                    {
                        log.Info("Wait cancelled by external token.");
                        throw;
                    }
                }
            }
        }
    }
}
