/*
 * Samples managed heap size, process private bytes and working set, plus machine-wide RAM figures
 * from three performance counters, for telemetry and the log. Initialize tries to create the
 * counters; any of them may end up null, and it still logs that monitoring is enabled. Telemetry
 * is produced only when all three exist, while the log always gets the process figures and adds
 * the GC and physical RAM lines only when all three exist. With the WMI flag set, both reporting
 * methods return early.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using Telvonex.Core.Logging;
using CA.Core.OS;
using CA.Core.Telemetering;

namespace CA.Core.Diagnostics.Private.ResourceUsages
{
    internal class MemoryUsage : IResourceUsage
    {
        private const string MemoryFormatString = "Total .NET memory: {0},\tPrivateMemorySize: {1},\tRAM WorkingSet: {2}";

        /// <summary>
        /// Each of these may be null if creation failed in Initialize; both reporting methods check
        /// before use.
        /// </summary>
        private PerformanceCounter totalAvailableMemoryCounter;
        private PerformanceCounter totalProcessesWorkingSetCounter;
        private PerformanceCounter percentCommittedBytesInUseCounter;

        public void Initialize(int processId, bool isWmiMonitoringDisabled)
        {
            if (isWmiMonitoringDisabled)
            {
                Log.Info("Memory usage monitoring is disabled.");
                return;
            }

            totalAvailableMemoryCounter = ResourceUsageHelpers.TryCreatePerformanceCounter("Memory", "Available Bytes");
            percentCommittedBytesInUseCounter = ResourceUsageHelpers.TryCreatePerformanceCounter("Memory", "% Committed Bytes In Use");
            // The "_Total" instance of the Process category gives the working set summed over
            // processes.
            totalProcessesWorkingSetCounter = ResourceUsageHelpers.TryCreatePerformanceCounter("Process", "Working Set", "_Total");

            Log.Info("Memory usage monitoring is enabled.");
        }

        public TelemetryProperties GetTelemetryProperties(Process process, bool isWmiMonitoringDisabled)
        {
            if (isWmiMonitoringDisabled || totalAvailableMemoryCounter == null || percentCommittedBytesInUseCounter == null || totalProcessesWorkingSetCounter == null)
            {
                return null;
            }

            // GetTotalMemory(false) reads the managed heap size without forcing a collection; the
            // used-RAM percentage comes from NextValue, the counter figures from RawValue, all
            // formatted with the invariant culture.
            return new TelemetryProperties
                       {
                           { TelemetryProperty.ManagedMemoryUsage, GC.GetTotalMemory(false).ToString(CultureInfo.InvariantCulture) },
                           { TelemetryProperty.PrivateMemoryUsage, process.PrivateMemorySize64.ToString(CultureInfo.InvariantCulture) },
                           { TelemetryProperty.RamUsage, process.WorkingSet64.ToString(CultureInfo.InvariantCulture) },
                           { TelemetryProperty.AllProcessesRamUsage, totalProcessesWorkingSetCounter.RawValue.ToString(CultureInfo.InvariantCulture) },
                           { TelemetryProperty.ComputerTotalRam, SystemInformation.TotalRamSize.ToString(CultureInfo.InvariantCulture) },
                           { TelemetryProperty.ComputerAvailableRam, totalAvailableMemoryCounter.RawValue.ToString(CultureInfo.InvariantCulture) },
                           { TelemetryProperty.ComputerPercentageOfUsedRam, percentCommittedBytesInUseCounter.NextValue().ToString(CultureInfo.InvariantCulture) }
                       };
        }

        public void LogResourceValues(Process process, bool isWmiMonitoringDisabled)
        {
            if (isWmiMonitoringDisabled)
            {
                return;
            }

            // Values are read once and reused for both the threshold test and the message.
            var privateBytes = process.PrivateMemorySize64;
            var workingSet = process.WorkingSet64;
            var totalDotNetMemory = GC.GetTotalMemory(false);

            // Warns when the managed heap is at least 1 GiB (1,073,741,824 bytes) or private bytes
            // exceed 2 GiB (2,147,483,648); for example a 900 MB heap with 2.5 GiB private bytes
            // still warns.
            if (totalDotNetMemory >= 1024L * 1024L * 1024L || (privateBytes > 2L * 1024L * 1024L * 1024L))
            {
                Log.Warn(
                    MemoryFormatString,
                    ResourceUsageHelpers.GetMemorySizeString(totalDotNetMemory),
                    ResourceUsageHelpers.GetMemorySizeString(privateBytes),
                    ResourceUsageHelpers.GetMemorySizeString(workingSet));
            }
            else
            {
                Log.Info(
                    MemoryFormatString,
                    ResourceUsageHelpers.GetMemorySizeString(totalDotNetMemory),
                    ResourceUsageHelpers.GetMemorySizeString(privateBytes),
                    ResourceUsageHelpers.GetMemorySizeString(workingSet));
            }

            // The process line above is logged even with counters missing; the lines below need
            // all three, and cast raw counter values to ulong and round the committed-bytes
            // percentage to a whole number.
            if (totalAvailableMemoryCounter == null || totalProcessesWorkingSetCounter == null || percentCommittedBytesInUseCounter == null)
            {
                return;
            }

            // Collection counts per generation since the process started.
            Log.Info(
                "Number of GC collections: [0]: {0}, [1]: {1}, [2]: {2}",
                GC.CollectionCount(0),
                GC.CollectionCount(1),
                GC.CollectionCount(2));

            // Log Physical Memory
            Log.Info(
                "Physical RAM: Total={0},  Available={1}, Used: {2}%,  Processes working set: {3}.",
                ResourceUsageHelpers.GetMemorySizeString(SystemInformation.TotalRamSize),
                ResourceUsageHelpers.GetMemorySizeString((ulong)totalAvailableMemoryCounter.RawValue),
                Math.Round(percentCommittedBytesInUseCounter.NextValue()),
                ResourceUsageHelpers.GetMemorySizeString((ulong)totalProcessesWorkingSetCounter.RawValue));
        }
    }
}
