/*
 * Periodically samples the current process's resource use through the injected IResourceUsage
 * components, writing their values to the log and sending telemetry records. Start stores the WMI
 * flag and creates the cancellation source. It logs the GC mode and Windows identity once, then
 * starts a background loop that initializes every usage. After a 40 s delay, each pass forces a GC
 * hourly, lets each usage log, sends telemetry on the first pass and after each send interval,
 * then waits LogInterval. Stop cancels that loop. The flag set by Start is passed on every usage
 * call, including GetTelemetryAsync, which samples on the caller's thread.
 */
using System.Diagnostics;
using System.Runtime;
using System.Security.Principal;
using Telvonex.Core.DependencyInjection;
using Telvonex.Core.Logging;
using Telvonex.Core.Threading.CrashOnFaulted;
using CA.Core.FeatureToggling;
using CA.Core.Lifecycle;
using CA.Core.Telemetering;
using CA.Core.Telemetering.Models;
using CA.Core.Time;

namespace CA.Core.Diagnostics.Private;

[SingleInstance]
// Don't mark public as users of this library should not use this class.
// It is only intended for internal use between ALROREN.NET libraries. 
internal class ResourceMonitor : IResourceMonitor, IStoppableService
{
    private readonly TimeSpan forcedGarbageCollectionInterval = TimeSpan.FromHours(1);
    /// <summary>
    /// Telemetry goes out hourly when the SendUserTelemetry development toggle is set and daily
    /// otherwise; the choice is made once, at construction.
    /// </summary>
    private readonly TimeSpan sendTelemetryInterval = DevelopmentFeatures.SendUserTelemetry ? TimeSpan.FromHours(1) : TimeSpan.FromHours(24);

    private readonly IEnumerable<IResourceUsage> resourceUsages;

    /// <summary>
    /// Lower bound enforced by the LogInterval setter.
    /// </summary>
    private readonly TimeSpan minLogInterval = TimeSpan.FromSeconds(1);
    /// <summary>
    /// Pause between the end of usage initialization and the first sample.
    /// </summary>
    private readonly TimeSpan firstTimeDelay = TimeSpan.FromSeconds(40);

    /// <summary>
    /// Window for the error limit: ten caught errors whose oldest is younger than this stop the
    /// loop.
    /// </summary>
    private readonly TimeSpan minTimeBetweenExceptions = TimeSpan.FromMinutes(30);

    /// <summary>
    /// Read at every wait, so a new LogInterval takes effect from the next pause.
    /// </summary>
    private TimeSpan logInterval = TimeSpan.FromMinutes(1);

    private CancellationTokenSource? cts;
    private bool isWmiMonitoringDisabled;

    /// <summary>
    /// Initializes a new instance of the <see cref="ResourceMonitor"/> class.
    /// </summary>
    /// <param name="resourceUsages">The resource usages.</param>
    public ResourceMonitor(IEnumerable<IResourceUsage> resourceUsages)
    {
        this.resourceUsages = resourceUsages;
    }

    /// <summary>
    /// Sets or gets the time between two logs of resource usages.
    /// </summary>
    public TimeSpan LogInterval
    {
        get
        {
            return logInterval;
        }

        set
        {
            // Clamps to at least one second; for example, 200 ms becomes 1 s.
            logInterval = value < minLogInterval ? minLogInterval : value;
        }
    }

    /// <summary>
    /// Starts monitoring the resources that are used by the current application.
    /// </summary>
    /// <param name="isWmiMonitoringDisabled">If true, Windows Management Instrumentation will be disabled as a monitoring source.</param>
    public void Start(bool isWmiMonitoringDisabled)
    {
        Log.Debug("Start monitoring resources");

        // Stored before the loop starts because initialization, logging and telemetry all pass it
        // to each usage.
        this.isWmiMonitoringDisabled = isWmiMonitoringDisabled;

        cts = new CancellationTokenSource();

        CancellationToken ct = cts.Token;

        LogGarbageCollectionModes();
        LogWindowsIdentity();

        // The token goes to both Task.Run and the loop; if it is cancelled before the task starts,
        // Task.Run never runs the loop.
        Task.Run(() => Log.Context("ResourceMonitor", () => MonitorLoopAsync(ct)), ct).CrashOnFaulted();
    }

    /// <summary>
    /// Stops the monitoring, if it is already started.
    /// </summary>
    public void Stop()
    {
        Log.Debug("Stop monitoring resources");

        // Cancelling makes the loop's pending delay or its next cancellation check throw, which
        // MonitorLoopAsync logs as a normal stop. The source is then cleared, so a second Stop
        // does nothing.
        cts?.Cancel();
        cts?.Dispose();
        cts = null;
    }

    /// <summary>
    /// Gets the telemetry of the current process.
    /// </summary>
    /// <param name="ct">The cancellation token of the process stopping the resource monitoring.</param>
    public Task<IEnumerable<TelemetryRecord>> GetTelemetryAsync(CancellationToken ct)
    {
        using Process process = Process.GetCurrentProcess();

        // Samples synchronously; the completed task only wraps a one-element sequence.
        TelemetryRecord record = CreateTelemetryRecord(process, ct);
        return Task.FromResult(new List<TelemetryRecord>() { record }.AsEnumerable());
    }

    private async Task MonitorLoopAsync(CancellationToken ct)
    {
        // Every exception ends here, so the background task completes normally. Cancellation is
        // logged as an ordinary stop, and anything else, such as a failing usage initialization,
        // is logged as a warning.
        try
        {
            Log.Debug("Resource monitoring loop started");

            // Runs on the background task once per Start, before the first delay.
            InitializeResourceUsages(ct);

            await MonitorLoopInternalAsync(ct);

            Log.Debug("Resource monitoring loop stopped");
        }
        catch (OperationCanceledException)
        {
            Log.Debug("Resource monitoring loop stopped");
        }
        catch (Exception exception)
        {
            Log.Warn("Resource monitoring loop stopped due to exception: {0}", exception);
        }
    }

    private async Task MonitorLoopInternalAsync(CancellationToken ct)
    {
        var latestExceptions = new List<DateTime>();

        await Task.Delay(firstTimeDelay, ct);

        // The GC timer starts now, so the first forced collection comes an hour into the loop,
        // while the null telemetry time makes the first pass send a record.
        Timestamp now = Timestamp.Now();
        Timestamp lastGarbageCollection = now;
        Timestamp? lastSendingOfTelemetry = default;

        while (!ct.IsCancellationRequested)
        {
            try
            {
                now = Timestamp.Now();
                if (now - lastGarbageCollection >= forcedGarbageCollectionInterval)
                {
                    lastGarbageCollection = now;
                    ForceGarbageCollection();
                }

                // Cancellation thrown here is excluded by the catch filter below and leaves the
                // loop through MonitorLoopAsync.
                ct.ThrowIfCancellationRequested();

                using (Process process = Process.GetCurrentProcess())
                {
                    // Logging runs before telemetry in the same pass, both against one Process
                    // object.
                    LogResourceUsage(process, ct);

                    if (lastSendingOfTelemetry == null || now - lastSendingOfTelemetry.Value >= sendTelemetryInterval)
                    {
                        lastSendingOfTelemetry = now;

                        TelemetryRecord record = CreateTelemetryRecord(process, ct);
                        Telemetry.SendRecord(record);
                    }
                }

                // Wait for next log
                await Task.Delay(logInterval, ct);
            }
            catch (Exception e) when (e is not OperationCanceledException)
            {
                Log.Warn("Resource monitoring exception: {0}", e);

                // Only the ten newest error times are kept.
                latestExceptions.Add(DateTime.Now);
                while (latestExceptions.Count > 10)
                {
                    latestExceptions.RemoveAt(0);
                }

                // Example: errors at minutes 0, 3, …, 27 make the tenth error see its oldest at
                // minute 0; 0 + 30 > 27, so the loop breaks. Had the oldest been at minute -5, the
                // loop would go on.
                if (latestExceptions.Count >= 10)
                {
                    var earliest = latestExceptions[0];
                    if (earliest.Add(minTimeBetweenExceptions) > DateTime.Now)
                    {
                        Log.Error("Resource monitoring loop stopped after 10 errors within 30 min. {0} -- {1}", earliest, DateTime.Now);
                        break;
                    }
                }

                // Wait for the next log after an error too, so a lasting fault is not retried at once.
                await Task.Delay(logInterval, ct);
            }
        }
    }

    private void InitializeResourceUsages(CancellationToken ct)
    {
        Log.Debug("Initializing resource usages");

        int processId;

        using (Process process = Process.GetCurrentProcess())
        {
            processId = process.Id;
        }

        foreach (IResourceUsage resourceUsage in resourceUsages)
        {
            ct.ThrowIfCancellationRequested();
            // Each usage gets the process id and the WMI flag; cancellation is checked between
            // usages, not inside one.
            resourceUsage.Initialize(processId, isWmiMonitoringDisabled);
        }

        Log.Debug("Initializing of resource usages finished");
    }

    private void ForceGarbageCollection()
    {
        Log.Debug("Garbage collector will be called and executed");

        // Blocking collection of all generations, run from the background loop.
        GC.Collect();

        Log.Debug("Garbage collector have been called");
    }

    private void LogResourceUsage(Process process, CancellationToken ct)
    {
        foreach (IResourceUsage resourceUsage in resourceUsages)
        {
            ct.ThrowIfCancellationRequested();
            resourceUsage.LogResourceValues(process, isWmiMonitoringDisabled);
        }
    }

    private TelemetryRecord CreateTelemetryRecord(Process process, CancellationToken ct)
    {
        var properties = new TelemetryProperties();

        foreach (IResourceUsage resourceUsage in resourceUsages)
        {
            ct.ThrowIfCancellationRequested();
            // Each usage adds its own properties; CpuUsage and DiskUsage can return null here.
            properties.Append(resourceUsage.GetTelemetryProperties(process, isWmiMonitoringDisabled));
        }

        return new TelemetryRecord
        {
            Category = TelemetryCategory.ResourceMonitor,
            Label = "ResourceUsage",
            Properties = properties,
        };
    }

    private static void LogGarbageCollectionModes()
    {
        string gcType = GCSettings.IsServerGC ? "server" : "workstation";
        Log.Info("Garbage collection is running in {0} mode with a max of {1} generations", gcType, GC.MaxGeneration);
    }

    private static void LogWindowsIdentity()
    {
        // Logged once per Start, giving the account name and whether it holds the Administrator
        // role.
        WindowsIdentity? identity = WindowsIdentity.GetCurrent();
        if (identity is null)
        {
            Log.Error("Could not read Windows identity.");
            return;
        }

        var principal = new WindowsPrincipal(identity);
        bool isAdmin = principal.IsInRole(WindowsBuiltInRole.Administrator);
        Log.Info("Executing Windows identity: {0}, Executing with Administrator privileges: {1}",
            identity.Name, isAdmin);
    }
}
