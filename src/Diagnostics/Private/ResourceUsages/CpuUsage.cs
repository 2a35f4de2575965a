/*
 * Reports machine-wide CPU load, per-logical-processor load and the current process's CPU share,
 * both as log lines and as two telemetry properties. Initialize must run first: it creates a total
 * counter, one counter per logical processor, and a WMI raw counter filtered on the process id. It
 * creates nothing when WMI monitoring is disabled. Both read paths return nothing unless the total
 * and process counters were both created, while per-processor counters can fail one by one and
 * then show as unavailable.
 */
using System.Diagnostics;
using System.Globalization;
using System.Text;
using Telvonex.Core.Logging;
using CA.Core.OS;
using CA.Core.Telemetering;

namespace CA.Core.Diagnostics.Private.ResourceUsages;

internal class CpuUsage : IResourceUsage
{
    private const string CounterNamePercentProcessorTime = "PercentProcessorTime";

    /// <summary>
    /// Holds null for any processor whose counter failed, so the list position stays equal to the
    /// processor index.
    /// </summary>
    private readonly List<PerformanceCounter?> totalCpuUsagePerCpuCounter = new();

    private PerformanceCounter? totalCpuUsageCounter;
    private WmiPerformanceCounter? currentProcessCpuUsageCounter;

    public void Initialize(int processId, bool isWmiMonitoringDisabled)
    {
        if (isWmiMonitoringDisabled)
        {
            Log.Info("CPU usage monitoring is disabled.");
            return;
        }

        totalCpuUsageCounter = ResourceUsageHelpers.TryCreatePerformanceCounter("Processor", "% Processor Time", "_Total");
        for (int logicalProcessorIndex = 0; logicalProcessorIndex < SystemInformation.NumberOfLogicalProcessors; ++logicalProcessorIndex)
        {
            PerformanceCounter? counter = ResourceUsageHelpers.TryCreatePerformanceCounter("Processor", "% Processor Time", logicalProcessorIndex.ToString(CultureInfo.InvariantCulture));
            totalCpuUsagePerCpuCounter.Add(counter);
        }
        // Selects the process row whose IDProcess equals this process's id and reads its processor
        // time as a Timer100Ns value; the helper has already called Next once.
        currentProcessCpuUsageCounter = ResourceUsageHelpers.TryCreateWmiPerformanceCounter("Win32_PerfRawData_PerfProc_Process", new List<CounterDescription>
            {
                new(CounterNamePercentProcessorTime, PerformanceCounterType.Timer100Ns),
            }, "Name", true, "IDProcess", processId.ToString(CultureInfo.InvariantCulture));

        // Only these two counters decide; failed per-processor counters do not disable monitoring.
        if (currentProcessCpuUsageCounter is null || totalCpuUsageCounter is null)
        {
            Log.Error("CPU usage monitoring is disabled, due to error during initialization.");
        }
        else
        {
            Log.Info("CPU usage monitoring is enabled.");
        }
    }

    public TelemetryProperties? GetTelemetryProperties(Process process, bool isWmiMonitoringDisabled)
    {
        if (isWmiMonitoringDisabled || (currentProcessCpuUsageCounter is null) || (totalCpuUsageCounter is null))
        {
            return null;
        }

        // Next takes a fresh sample before GetValue reads it.
        currentProcessCpuUsageCounter.Next();

        float totalCpuUsage = totalCpuUsageCounter.NextValue();
        // Divided by the logical processor count, so a value of 200 on 8 processors is reported as
        // 25.
        float currentProcessCpuUsage = currentProcessCpuUsageCounter.GetValue(CounterNamePercentProcessorTime) / SystemInformation.NumberOfLogicalProcessors;

        return new TelemetryProperties()
        {
            { TelemetryProperty.AllProcessesCpuUsage, totalCpuUsage.ToString(CultureInfo.InvariantCulture) },
            { TelemetryProperty.CpuUsage, currentProcessCpuUsage.ToString(CultureInfo.InvariantCulture) },
        };
    }

    public void LogResourceValues(Process process, bool isWmiMonitoringDisabled)
    {
        if (isWmiMonitoringDisabled || (currentProcessCpuUsageCounter is null) || (totalCpuUsageCounter is null))
        {
            return;
        }

        LogCpuUsage(process);

        LogUsagePerCpu();
    }

    private void LogUsagePerCpu()
    {
        var builder = new StringBuilder("Total CPU usage per CPU:");

        for (var i = 0; i < totalCpuUsagePerCpuCounter.Count; ++i)
        {
            if (totalCpuUsagePerCpuCounter[i] is not null)
            {
                // Each per-processor read takes a new sample and is formatted like " 0=12.50%".
                builder.AppendFormat(CultureInfo.InvariantCulture, " {0}={1:F2}%", i, totalCpuUsagePerCpuCounter[i]!.NextValue());
            }
            else
            {
                builder.AppendFormat(CultureInfo.InvariantCulture, " {0}=Unavailable", i);
            }
        }

        Log.Info(builder.ToString());
    }

    private void LogCpuUsage(Process process)
    {
        currentProcessCpuUsageCounter!.Next();

        float totalCpuUsage = totalCpuUsageCounter!.NextValue();
        float currentProcessCpuUsage = currentProcessCpuUsageCounter.GetValue(CounterNamePercentProcessorTime) / SystemInformation.NumberOfLogicalProcessors;

        // At a total load of 90% or more, the same line is logged as a warning.
        if (totalCpuUsage < 90)
        {
            Log.Info("Total CPU usage: {0:F2}%,\tCurrentProcess {1:F2}%, Id={2}.",
                totalCpuUsage,
                currentProcessCpuUsage,
                process.Id);
        }
        else
        {
            Log.Warn("Total CPU usage: {0:F2}%,\tCurrentProcess {1:F2}%, Id={2}.",
                totalCpuUsage,
                currentProcessCpuUsage,
                process.Id);
        }
    }
}
