/*
 * Gathers records from the injected telemetry sources and sends them through the static Telemetry
 * facade. Start launches a background loop that waits five minutes, then queries each source in
 * turn, sends non-empty results tagged with one session id per cycle, and repeats about every 24
 * hours. StopAsync cancels that loop, then gathers the records of sources flagged
 * SendTelemetryBeforeClosing under soft and hard timeouts and sends them as one batch. The
 * cancellation source is the state shared by these paths.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.Core.Logging;
using Telvonex.Core.Threading.CrashOnFaulted;
using CA.Core.Telemetering.Models;

namespace CA.Core.Telemetering
{
    public class TelemetryService : ITelemetryService
    {
        private readonly IReadOnlyList<ITelemetrySource> sources;
        private readonly TimeSpan beforeStartInterval = TimeSpan.FromMinutes(5);
        private readonly TimeSpan inbetweenInterval = TimeSpan.FromMinutes(2);
        private readonly TimeSpan longInterval = TimeSpan.FromHours(24);
        private readonly TimeSpan beforeClosingSoftTimeout = TimeSpan.FromMinutes(20);
        private readonly TimeSpan beforeClosingHardTimeout = TimeSpan.FromMinutes(30);

        /// <summary>
        /// Owned by this service. It is replaced on each Start, cancelled and disposed by Start and
        /// StopAsync, and null after StopAsync.
        /// </summary>
        private CancellationTokenSource cts;

        public TelemetryService(IReadOnlyList<ITelemetrySource> sources)
        {
            this.sources = sources;
        }

        public void Start()
        {
            // Cancelling the previous token first makes a second Start end the old loop rather
            // than leave it running beside the new one.
            cts?.Cancel();
            cts?.Dispose();
            cts = new CancellationTokenSource();
            var ct = cts.Token;
            // The loop is not awaited; its task is handed to CrashOnFaulted instead.
            _ = Task.Run(() => SendTelemetrySystemSetupPeriodicallyAsync(ct), ct).CrashOnFaulted();
        }

        public async Task StopAsync()
        {
            cts?.Cancel();
            cts?.Dispose();
            cts = null;
            // Runs after cancellation has been requested for the periodic loop.
            await SendTelemetryBeforeClosingAsync();
        }

        public void Stop()
        {
            // Blocks the calling thread until the before-closing send finishes, which can take up
            // to the 30-minute hard timeout.
            StopAsync()
                .ConfigureAwait(false)
                .GetAwaiter()
                .GetResult();
        }

        private async Task SendTelemetrySystemSetupPeriodicallyAsync(CancellationToken ct)
        {
            await Task.Delay(beforeStartInterval, ct);

            while (!ct.IsCancellationRequested)
            {
                Log.Debug("Periodic telemetry: Starting");

                // One id per cycle ties together all records sent in that pass, across all
                // sources.
                var sessionParsedId = Guid.NewGuid().ToString();
                var stopwatch = Stopwatch.StartNew();
                
                foreach (var telemetrySource in sources)
                {
                    try
                    {
                        // Checked before each source, so a cancellation between sources ends the
                        // loop at the next source.
                        ct.ThrowIfCancellationRequested();

                        var records = (await telemetrySource.GetTelemetryAsync(ct)).ToList();
                        // A source with no records gets neither a send nor the two-minute pause.
                        if (!records.Any())
                            continue;
                        
                        Telemetry.SendRecords(records, limitBypass: true, sessionParsedId);
                        
                        // The pause after each non-empty source spreads the sends out over time.
                        await Task.Delay(inbetweenInterval, ct);
                    }
                    catch (OperationCanceledException) when (ct.IsCancellationRequested)
                    {
                        // Only cancellation of this loop's own token ends the loop. Any other
                        // exception is logged and reported, and the next source is tried.
                        Log.Debug("Periodic sending of telemetry stopped");
                        return;
                    }
                    catch (Exception e)
                    {
                        Log.Warn($"Periodic sending of telemetry failed: {e}");
                        Telemetry.Exception(TelemetryCategory.Telemetry, e, limitBypass:true);
                    }
                }

                Log.Debug("Periodic telemetry: Done");

                stopwatch.Stop();
                // The next cycle starts about 24 hours after this one began: a 10-minute pass
                // waits 23 h 50 min. A pass longer than 24 hours starts the next cycle at once.
                var delayTime = longInterval - stopwatch.Elapsed;
                if (delayTime > TimeSpan.Zero)
                {
                    await Task.Delay(delayTime, ct);
                }
            }
        }

        private Task SendTelemetryBeforeClosingAsync()
        {
            return Log.Context(
                async () =>
                {
                    var timeoutCts = new CancellationTokenSource();
                    var telemetrySourcesCts = new CancellationTokenSource();
                    // Soft timeout: after 20 minutes the sources' token is cancelled, which stops
                    // only the sources that observe it.
                    telemetrySourcesCts.CancelAfter(beforeClosingSoftTimeout);
                    
                    try
                    {
                        Log.Info($"Start sending telemetry before closing");
                        
                        var telemetrySourcesBeforeClosing = sources.Where(s => s.SendTelemetryBeforeClosing).ToList();
                        // Hard timeout: a plain delay raced against the sources, which also covers
                        // sources that ignore cancellation.
                        var hardTimeoutTask = Task.Delay(beforeClosingHardTimeout, timeoutCts.Token);

                        var sourceTasks = new List<Task<IEnumerable<TelemetryRecord>>>();
                        foreach (var source in telemetrySourcesBeforeClosing)
                        {
                            sourceTasks.Add(GetTelemetryFromSourceAsync(source, telemetrySourcesCts.Token));
                        }

                        // WhenAny does not throw for faulted or cancelled sources, so their
                        // outcome is checked below.
                        await Task.WhenAny(Task.WhenAll(sourceTasks), hardTimeoutTask);
                        
                        // A cancelled source or an expired hard timeout abandons the whole batch.
                        // Nothing is sent, and only a TimeoutException is reported.
                        if (sourceTasks.Any(task => task.IsCanceled) || hardTimeoutTask.IsCompleted)
                        {
                            Log.Warn("Aborted sending telemetry before closing because the process appears to be stuck.");
                            Telemetry.Exception(TelemetryCategory.Telemetry, new TimeoutException("Before closing telemetry was not sent because the data gathering process appears to be stuck."), limitBypass: false);
                            return;
                        }

                        // Reading Result of a faulted source throws here, and the catch below
                        // reports it, so one failing source also drops the batch.
                        var records = sourceTasks.SelectMany(t => t.Result).ToList();
                        Log.Debug($"Periodic records to send: {records.Count}");

                        if (!records.Any())
                            return;

                        // All before-closing records share one fresh session id, separate from the
                        // ids of the periodic cycles.
                        Telemetry.SendRecords(records, limitBypass: true, sessionParseId: Guid.NewGuid().ToString());
                        Log.Info($"Finished sending telemetry before closing");
                    }
                    catch (Exception e)
                    {
                        Log.Warn($"Failed sending telemetry before closing: {e}");
                        Telemetry.Exception(TelemetryCategory.Telemetry, e, limitBypass: true);
                    }
                    finally
                    {
                        // Cancelling timeoutCts ends the pending hard-timeout delay.
                        // telemetrySourcesCts is cancelled so that sources still running are
                        // signalled to stop.
                        timeoutCts.Cancel();
                        timeoutCts.Dispose();

                        telemetrySourcesCts.Cancel();
                        telemetrySourcesCts.Dispose();
                    }
                });
        }

        /// <summary>
        /// Wraps one source's query in a log context and logs its start and end with the source's
        /// type name. Exceptions and cancellation flow into the returned task.
        /// </summary>
        private static Task<IEnumerable<TelemetryRecord>> GetTelemetryFromSourceAsync(ITelemetrySource source, CancellationToken ct)
        {
            return Log.Context(
                async () =>
                {
                    Log.Debug($"Start getting telemetry from source: {source.GetType().Name}");
                    var records = await source.GetTelemetryAsync(ct);
                    Log.Debug($"Finished getting telemetry from source: {source.GetType().Name}");
                    return records;
                });
        }
    }
}
