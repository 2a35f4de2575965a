/*
 * Reports the process thread count, free thread-pool worker and I/O threads, and current and peak
 * long-running task counts to telemetry and the log. Both methods read the same five values fresh
 * at call time and ignore the WMI flag, and Initialize only logs, so thread monitoring is always
 * on.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using Telvonex.Core.Logging;
using Telvonex.Core.Threading;
using CA.Core.Telemetering;

namespace CA.Core.Diagnostics.Private.ResourceUsages
{
    internal class ThreadUsage : IResourceUsage
    {
        public void Initialize(int processId, bool isWmiMonitoringDisabled)
        {
            Log.Info("Threads monitoring is enabled.");
        }

        public TelemetryProperties GetTelemetryProperties(Process process, bool isWmiMonitoringDisabled)
        {
            // Process.Threads counts the operating system threads of the process, not only managed
            // ones.
            var processThreadCount = process.Threads.Count;

            int availableWorkerThreads;
            int availableAsyncIOThreadCount;
            // Available counts are the pool maximum minus threads in use, so smaller numbers mean
            // a busier pool.
            ThreadPool.GetAvailableThreads(out availableWorkerThreads, out availableAsyncIOThreadCount);

            int currentLongRunningTaskCount;
            int peakLongRunningTaskCount;
            // Current and peak counts of tasks run through LongRunningTask.
            LongRunningTask.GetTaskCounters(out currentLongRunningTaskCount, out peakLongRunningTaskCount);

            return new TelemetryProperties
                       {
                           { TelemetryProperty.ThreadCount, processThreadCount.ToString(CultureInfo.InvariantCulture) },
                           { TelemetryProperty.AvailableWorkerThreadCount, availableWorkerThreads.ToString(CultureInfo.InvariantCulture) },
                           { TelemetryProperty.AsyncIOThreadCount, availableAsyncIOThreadCount.ToString(CultureInfo.InvariantCulture) },
                           { TelemetryProperty.LongRunningTaskCount, currentLongRunningTaskCount.ToString(CultureInfo.InvariantCulture) },
                           { TelemetryProperty.LongRunningPeakTaskCount, peakLongRunningTaskCount.ToString(CultureInfo.InvariantCulture) }
                       };
        }

        public void LogResourceValues(Process process, bool isWmiMonitoringDisabled)
        {
            var processThreadCount = process.Threads.Count;

            int availableWorkerThreads;
            int availableAsyncIOThreadCount;
            ThreadPool.GetAvailableThreads(out availableWorkerThreads, out availableAsyncIOThreadCount);

            int currentLongRunningTaskCount;
            int peakLongRunningTaskCount;
            LongRunningTask.GetTaskCounters(out currentLongRunningTaskCount, out peakLongRunningTaskCount);

            // Dependent upon the process and environment (e.g. x64 or x86), 
            // it is important to have enough worker and async IO threads.
            // If this limit is reached, async IO threads will not be available for I/O completion ports.
            // The limit will likely impact the system alot!
            var minimumAvailableWorkerThreads = Environment.Is64BitProcess ? 32500 : 800;
            // Logs as info only when both counts are above their floors; for a 64-bit process with
            // 32,767 worker and 1,000 I/O threads free it is info, while 900 free I/O threads
            // gives a warning, since 900 is not above 950.
            if (availableWorkerThreads > minimumAvailableWorkerThreads && availableAsyncIOThreadCount > 950)
            {
                Log.Info("Available Worker Threads: {0} and Async IO Threads: {1}", availableWorkerThreads, availableAsyncIOThreadCount);
            }
            else
            {
                Log.Warn("Available Worker Threads: {0} and Async IO Threads: {1}", availableWorkerThreads, availableAsyncIOThreadCount);
            }

            Log.Info("LongRunningTask Current Tasks: {0}, Peak Tasks: {1}", currentLongRunningTaskCount, peakLongRunningTaskCount);

            // Below 1,500 threads logs as info; 1,500 or more as a warning.
            if (processThreadCount < 1500)
            {
                Log.Info("Process threads: {0}", processThreadCount);
            }
            else
            {
                Log.Warn("Process threads: {0}", processThreadCount);
            }
        }
    }
}
