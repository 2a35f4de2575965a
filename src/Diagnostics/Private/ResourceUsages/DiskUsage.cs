/*
 * Logs queue lengths for physical disks, and throughput and free space for logical disks, by
 * keeping one monitor per disk name; it contributes no telemetry. Initialize builds monitors for
 * the disks listed at that moment. Each LogResourceValues first adds monitors for newly listed
 * names, then logs every monitor. Any monitor whose read throws InvalidOperationException is
 * dropped and disposed, so a vanished disk stops being logged and is re-added on a later pass if
 * it is listed again. All of this is skipped when WMI monitoring is disabled.
 */
using System.Diagnostics;
using Telvonex.Core.Logging;
using CA.Core.Telemetering;
using CA.Core.Text;

namespace CA.Core.Diagnostics.Private.ResourceUsages;

internal class DiskUsage : IResourceUsage
{
    /// <summary>
    /// Only monitors whose Initialize succeeded are kept here.
    /// </summary>
    private readonly List<PhysicalDiskMonitor> physicalDiskMonitors = new();
    private readonly List<LogicalDiskMonitor> logicalDiskMonitors = new();

    public void Initialize(int processId, bool isWmiMonitoringDisabled)
    {
        if (isWmiMonitoringDisabled)
        {
            Log.Info("Disk monitoring is disabled.");
            return;
        }

        // A DiagnosticsException skips only that disk; any other exception leaves Initialize, and
        // through the monitor's usage initialization it ends the monitoring loop.
        AddPhysicalDiskMonitors(physicalDiskMonitors, PhysicalDiskMonitor.DiskNames);
        AddLogicalDiskMonitors(logicalDiskMonitors, LogicalDiskMonitor.DiskNames);

        Log.Info("Disk monitoring is enabled.");
    }

    public TelemetryProperties? GetTelemetryProperties(Process process, bool isWmiMonitoringDisabled)
    {
        // No disk values go into telemetry.
        return null;
    }

    public void LogResourceValues(Process process, bool isWmiMonitoringDisabled)
    {
        if (isWmiMonitoringDisabled)
        {
            return;
        }

        // Runs before logging, so disks that appeared since the last pass are logged in this one.
        UpdateDiskMonitors();

        LogPhysicalDiskUsage(physicalDiskMonitors);
        LogLogicalDiskUsage(logicalDiskMonitors);
    }

    private void UpdateDiskMonitors()
    {
        // Example: with monitors for A and B and DiskNames listing A, B and C, only C gets a new
        // monitor.
        IEnumerable<string> physicalDisks = physicalDiskMonitors.Select(diskMonitor => diskMonitor.InstanceName).ToList();
        AddPhysicalDiskMonitors(physicalDiskMonitors, PhysicalDiskMonitor.DiskNames.Except(physicalDisks));

        IEnumerable<string> logicalDisks = logicalDiskMonitors.Select(diskMonitor => diskMonitor.InstanceName).ToList();
        AddLogicalDiskMonitors(logicalDiskMonitors, LogicalDiskMonitor.DiskNames.Except(logicalDisks));
    }

    private static void LogPhysicalDiskUsage(List<PhysicalDiskMonitor> physicalDiskMonitors)
    {
        // Iterates over a copy because a failing disk is removed from the list inside the loop.
        foreach (PhysicalDiskMonitor? diskMonitor in physicalDiskMonitors.ToList())
        {
            try
            {
                string instanceName = diskMonitor.InstanceName;
                float readQueueLength = diskMonitor.ReadQueueLength;
                float writeQueueLength = diskMonitor.WriteQueueLength;

                // Both queues must be below 2 for an info line; a read length of 0.5 with a write
                // length of 3 logs a warning.
                if (readQueueLength < 2 && writeQueueLength < 2)
                {
                    Log.Info("Physical disk '{0}': Avg. Read Queue Length: {1:F1}, Avg. Write Queue Length: {2:F1}",
                        instanceName, readQueueLength, writeQueueLength);
                }
                else
                {
                    Log.Warn("Physical disk '{0}': Avg. Read Queue Length: {1:F1}, Avg. Write Queue Length: {2:F1}",
                        instanceName, readQueueLength, writeQueueLength);
                }
            }
            catch (InvalidOperationException exception)
            {
                Log.Warn("Physical disk '{0}': No information available: {1}", diskMonitor.InstanceName, exception.Message);
                // After removal, UpdateDiskMonitors can create a fresh monitor on a later pass if
                // the name is still listed.
                physicalDiskMonitors.Remove(diskMonitor);
                diskMonitor.Dispose();
            }
        }
    }

    private static void LogLogicalDiskUsage(List<LogicalDiskMonitor> logicalDiskMonitors)
    {
        foreach (LogicalDiskMonitor? diskMonitor in logicalDiskMonitors.ToList())
        {
            try
            {
                // Rates are cast to ulong for the rate formatter, free space is rounded to a whole
                // percent, and free bytes are padded to seven characters.
                Log.Info("Logical disk '{0}': Disk Read Bytes/sec: {1}, Disk Write Bytes/sec: {2}, Free Space: {3}%, Available: {4}",
                    diskMonitor.InstanceName,
                    DataRateToString.GetByteRateText((ulong)diskMonitor.ReadBytesPerSecond),
                    DataRateToString.GetByteRateText((ulong)diskMonitor.WriteBytesPerSecond),
                    Math.Round(diskMonitor.PercentFreeSpace),
                    ResourceUsageHelpers.GetMemorySizeString(diskMonitor.FreeBytes));
            }
            catch (InvalidOperationException exception)
            {
                Log.Warn("Logical disk '{0}': No information available: {1}", diskMonitor.InstanceName, exception.Message);
                logicalDiskMonitors.Remove(diskMonitor);
                diskMonitor.Dispose();
            }
        }
    }

    private static void AddPhysicalDiskMonitors(List<PhysicalDiskMonitor> physicalDiskMonitors, IEnumerable<string> physicalDiskNames)
    {
        // Every monitor created here is either kept in the list or disposed.
        foreach (string diskName in physicalDiskNames)
        {
            var physicalDiskMonitor = new PhysicalDiskMonitor(diskName);
            try
            {
                physicalDiskMonitor.Initialize();
                physicalDiskMonitors.Add(physicalDiskMonitor);
            }
            catch (DiagnosticsException e)
            {
                Log.Error("Could not create physical disk monitor for {0}: {1}", diskName, e);
                physicalDiskMonitor.Dispose();
            }
        }
    }

    private static void AddLogicalDiskMonitors(List<LogicalDiskMonitor> logicalDiskMonitors, IEnumerable<string> logicalDiskNames)
    {
        foreach (string diskName in logicalDiskNames)
        {
            var logicalDiskMonitor = new LogicalDiskMonitor(diskName);
            try
            {
                logicalDiskMonitor.Initialize();
                logicalDiskMonitors.Add(logicalDiskMonitor);
            }
            catch (DiagnosticsException e)
            {
                Log.Error("Could not create logical disk monitor for {0}: {1}", diskName, e);
                logicalDiskMonitor.Dispose();
            }
        }
    }
}
