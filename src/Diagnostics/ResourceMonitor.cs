using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Security.Principal;
using System.Text;
using System.Threading;
using Telvonex.Core.Logging;
using Telvonex.Core.Threading;
using CA.Core.OS;
using CA.Core.Text;

namespace CA.Core.Diagnostics
{
    ///<summary>Monitor the resources available and used by the executing process and system. It can log memory usage,
    /// CPU usage, handle usage, what the framework is reporting as available worker threads and availble async IO threads, 
    /// GDI object usage, disk idle time, free space available on logical disks, NIC send/recieve rates, and the exceptions 
    /// being thrown per second.</summary>
    public class ResourceMonitor : IDisposable
    {
        /// <summary>
        /// Value of long.MaxValue that CurrentBandwidth reports when the interface gives no
        /// bandwidth figure.
        /// </summary>
        private const long CurrentBandwidthNotAvailable = 9223372036854775807L;
 
        private const string CounterNamePercentProcessorTime = "PercentProcessorTime";
        private const string CounterNameBytesSentPerSec = "BytesSentPerSec";
        private const string CounterNameBytesReceivedPerSec = "BytesReceivedPerSec";
        private const string CounterNameBytesTotalPerSec = "BytesTotalPerSec";
        private const string CounterNameCurrentBandwidth = "CurrentBandwidth";
        private const string CounterNamePercentCommittedBytesInUse = "% Committed Bytes In Use";

        //Totals for .NET CLR exception counters seem to stop incrementing at 2,147,483,642 so we will just use this to set
        //thresholds and log when we are hitting a really big number.
        private const int TotalNumberExceptionsLoggingLimit = 2000000000;

        private const int BitsPerByte = 8;


        /// <summary>
        /// Flag values passed to GetGuiResources to choose between the GDI object count and the
        /// USER object count.
        /// </summary>
        private const int GdiObjectsFlag = 0;
        private const int UserObjectsFlag = 1;

        private readonly Thread thread;
      
        private readonly MonitorSettings settings;

        private readonly IEnumerable<IResourceLogProvider> resourceLogProviders;

        private PerformanceCounter totalCpuUsageCounter;
        private List<PerformanceCounter> totalCpuUsagePerCpuCounter;     
        private WmiPerformanceCounter currentProcessCpuUsageCounter;                  

        private PerformanceCounter thrownExceptionsCounter;

        private PerformanceCounter totalAvailableMemoryCounter;
        private PerformanceCounter totalProcessesWorkingSetCounter;

        private SortedDictionary<string, WmiPerformanceCounter> networkUsagePerInterfaceCounters;

        private List<PhysicalDiskMonitor> physicalDiskMonitors;
        private List<LogicalDiskMonitor> logicalDiskMonitors;

        private PerformanceCounter percentCommittedBytesInUseCounter;

        private bool isDisposed;

        private readonly ManualResetEvent threadExitEvent = new ManualResetEvent(false);
        
        /// <summary>
        /// Number of log iterations between forced garbage collections.
        /// </summary>
        private static readonly int IterationsBetweenGarbageCollections = 60;

        private int iterationsSinceGarbageCollection;

        private bool hasExceededExceptionLimit;

        /// <summary>
        /// This class provides instrumentation of resources and application execution state.
        /// It can log memory usage, CPU usage, GDI object usage
        /// </summary>
        /// <param name="settings">Contain settings come from the service config file will be used to indicate 
        /// every MonitorResource how exactly to behave</param>
        /// <param name="resourceLogProviders">An optional collection of components that implement <see cref="IResourceLogProvider"/>
        /// that provide string information on resource usage.</param>
        public ResourceMonitor(MonitorSettings settings, IEnumerable<IResourceLogProvider> resourceLogProviders = null)
        {
            this.settings = settings;
            this.resourceLogProviders = resourceLogProviders;

            LogMonitorSettings();

            LogGarbageCollectionModes();

            thread = new Thread(ThreadLoop) { IsBackground = true, Priority = ThreadPriority.AboveNormal };
            thread.Name = thread.ManagedThreadId + "_" + "ResourceMonitor";
        }

        /// <summary>
        /// The Resource Monitor's core responsibility is to start its logging thread.
        /// </summary>       
        public void Start()
        {
            Log.Info("Start");
            var windowsIdentity = WindowsIdentity.GetCurrent();

            if (windowsIdentity == null)
            {
                Log.Error("Could not read Windows identity.");
            }
            else
            {
                bool isAdministrator = new WindowsPrincipal(windowsIdentity).
                    IsInRole(WindowsBuiltInRole.Administrator);

                Log.Info(
                    "Executing Windows identity: {0}, Executing with Administrator privileges: {1}",
                    windowsIdentity.Name,
                    isAdministrator);
            }

            Log.Context(
                () =>
                {
                    Log.Info("Monitoring resources");
                    thread.Start();
                });
        }

        /// <summary>Interrupt the resource monitor the next time it wants to log some resource or sleep</summary>       
        public void Stop()
        {
            Log.Debug("Interrupting Resource Monitor.");

            // The exit event wakes the thread from either WaitOne, so the loop ends within one
            // wait instead of after a full PeriodicInterval.
            threadExitEvent.Set();
            // Counters are disposed only once the thread has exited; if the join times out they
            // stay alive, because the thread may still be reading them.
            if (thread.Join(TimeSpan.FromSeconds(10)))
            {
                Dispose();
            }
            else
            {
                Log.Error("Could not interrupt ResourceMonitor thread.");
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if we are disposing, false if called from the finalizer.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Note disposing has been done.
            if (!isDisposed)
            {
                // If disposing equals true, dispose all managed
                // and unmanaged resources.
                if (disposing)
                {
                     currentProcessCpuUsageCounter?.Dispose();
                     thrownExceptionsCounter?.Dispose();
                     totalAvailableMemoryCounter?.Dispose();
                     percentCommittedBytesInUseCounter?.Dispose();
                     totalProcessesWorkingSetCounter?.Dispose();
                     totalCpuUsageCounter?.Dispose();
                    if (totalCpuUsagePerCpuCounter != null)
                    {
                        foreach (PerformanceCounter pc in totalCpuUsagePerCpuCounter)
                        {
                            pc?.Dispose();
                        }
                    }

                    if (networkUsagePerInterfaceCounters != null)
                    {
                        foreach (WmiPerformanceCounter pc in networkUsagePerInterfaceCounters.Values)
                        {
                            pc?.Dispose();
                        }
                    }

                    if (physicalDiskMonitors != null)
                    {
                        foreach (PhysicalDiskMonitor monitor in physicalDiskMonitors)
                        {
                            monitor.Dispose();
                        }
                    }

                    if (logicalDiskMonitors != null)
                    {
                        foreach (LogicalDiskMonitor monitor in logicalDiskMonitors)
                        {
                            monitor.Dispose();
                        }
                    }
                }
            }
            // Set even when called from the finalizer, so a later Dispose call does not touch
            // counters a second time.
            isDisposed = true;
        }

        /// <summary>
        /// Loop until the resource monitor's separate thread receives an interrupt.  On each iteration
        /// over the loop we log the current resource usage. The number of milliseconds it waits until
        /// the next log is determined by the PeriodicInterval setting in the Settings.Default bag
        /// of properties.
        /// </summary>
        /// <remarks>The loop begins by sleeping, then it logs, and then it starts sleeping over again.</remarks>
        private void ThreadLoop()
        {
            // Holds the times of the most recent failures, at most ten, oldest first.
            IList<DateTime> previousErrors = new List<DateTime>();
            var tenErrorWindow = new TimeSpan(0, 0, 30, 0);

            // Counter creation runs on the monitor thread, so the constructor and Start return
            // without waiting for WMI and counter setup.
            InitializePerformanceCounters();
            /* Since InitializePerformanceCounters must be called, that's what we're
            sleeping on now since that initialization processing will lead to a CPU spike. */
            if (threadExitEvent.WaitOne(settings.FirstRunDelay))
            {
                Log.Info("Resource monitor stopped by interruption before entering loop");
                return;
            }

            do
            {
                try
                {
                    LogResourceUsage();
                }
                catch (Exception ex)
                {
                    Log.Warn("Resource monitor exception: {0}", ex);

                    previousErrors.Add(DateTime.Now);
                    // Keep only the last ten failure times, so index 0 is the tenth most recent.
                    while (previousErrors.Count > 10)
                    {
                        // Remove the earliest entry.
                        previousErrors.RemoveAt(0);
                    }

                    if (previousErrors.Count >= 10)
                    {
                        // Stop when the tenth most recent failure is less than 30 minutes old,
                        // meaning ten failures within the window; slower failures keep the loop
                        // running.
                        if (previousErrors[0].Add(tenErrorWindow) > DateTime.Now)
                        {
                            Log.Error("Resource monitor stopped after 10 errors within 30 min. {0} -- {1}",
                                      previousErrors[0], DateTime.Now);
                            break;
                        }
                    }
                }
            } while (!threadExitEvent.WaitOne(settings.PeriodicInterval));

            Log.Info("Resource monitor stopped");
        }

        /// <summary>
        /// This method checks the enabled status of all monitors, checks the logging type
        /// and logs the monitored stats accordingly.
        /// </summary>
        private void LogResourceUsage()
        {
            // Memory is always sampled, because LogMemoryUsage also drives the periodic forced
            // collection; the flag only controls whether anything is logged.
            LogMemoryUsage(settings.IsMonitoringMemory);

            if (settings.IsMonitoringHandles)
            {
                LogHandleUsage();
            }

            if (settings.IsMonitoringGuiHandles)
            {
                LogGuiHandleUsage();
            }

            if (settings.IsMonitoringThreads)
            {
                LogFrameworkThreadPoolUsage();
                LogApplicationThreadPoolUsage();
                LogProcessThreads();
            }

            LogCpuUsage(settings.IsMonitoringCpu);

            if (settings.IsMonitoringExceptions)
            {
                LogThrownExceptions();
            }

            if (settings.IsMonitoringNetwork)
            {
                LogNetworkUsage();
            }

            if (settings.IsMonitoringDisks)
            {
                LogPhysicalDiskUsage();
                LogLogicalDiskUsage();
            }

            LogCustomResources();
        }

        /// <summary>
        /// Log memory usage
        /// </summary>        
        private void LogMemoryUsage(bool logToFile)
        {
            using (Process process = Process.GetCurrentProcess())
            {
                // Collect garbage prior to getting the memory usage, so we're talking
                // about the effective memory that the process is using.
                iterationsSinceGarbageCollection++;
                // With the default of 60 iterations, a full collection runs once every 60 periodic
                // intervals instead of on every sample.
                if (iterationsSinceGarbageCollection >= IterationsBetweenGarbageCollections)
                {
                    Log.Debug("Garbage collector will be called and executed");
                    GC.Collect();
                    Log.Debug("Garbage collector have been called");
                    
                    // Reset our counter.
                    iterationsSinceGarbageCollection = 0;
                }

                // false means no collection is forced here; the figure reflects the collection
                // above only on iterations where one ran.
                ulong total = (ulong)GC.GetTotalMemory(false);
                string currentMemorySizeString = GetMemorySizeString(total);

                string privateMemorySizeString = GetMemorySizeString((ulong)process.PrivateMemorySize64);
                string ramWorkingSetString = GetMemorySizeString((ulong)process.WorkingSet64);

                if (logToFile)
                {
                    // Warn when the managed heap reaches 1 GiB (1,073,741,824 bytes) or private
                    // memory exceeds 2 GiB (2,147,483,648 bytes).
                    if (total >= 1073741824UL || process.PrivateMemorySize64 > 2147483648L)
                    {
                        Log.Warn("Total .NET memory: {0},\tPrivateMemorySize: {1},\tRAM WorkingSet: {2}", currentMemorySizeString, privateMemorySizeString, ramWorkingSetString);
                    }
                    else
                    {
                        Log.Info("Total .NET memory: {0},\tPrivateMemorySize: {1},\tRAM WorkingSet: {2}", currentMemorySizeString, privateMemorySizeString, ramWorkingSetString);
                    }
                    // A missing counter ends the method after the process figures are logged, so
                    // the GC counts and the physical RAM line are skipped as well.
                    if ( totalAvailableMemoryCounter == null)
                    {
                        Log.Error("LogMemoryUsage - Unable to log physical memory usage since pcTotalAvailableMemory == null");
                        return;
                    }
                    if (totalProcessesWorkingSetCounter == null)
                    {
                        Log.Error("LogMemoryUsage - Unable to log physical memory usage since pcTotalProcessesWorkingSet == null");
                        return;
                    }
                    if (percentCommittedBytesInUseCounter == null)
                    {
                        Log.Error("LogMemoryUsage - Unable to log physical memory usage since pcPercentCommittedBytesInUse == null");
                        return;
                    }
                    Log.Info("Number of GC collections: [0]: {0}, [1]: {1}, [2]: {2}",
                        GC.CollectionCount(0), GC.CollectionCount(1),
                        GC.CollectionCount(2));

                    Log.Info("Physical RAM: Total={0},  Available={1}, Used: {2}%,  Processes working set: {3}.",
                             GetMemorySizeString(SystemInformation.TotalRamSize),
                             GetMemorySizeString((ulong)totalAvailableMemoryCounter.RawValue),
                             Math.Round(percentCommittedBytesInUseCounter.NextValue()),
                             GetMemorySizeString((ulong)totalProcessesWorkingSetCounter.RawValue));
                }
            }
        }

        /// <summary>
        /// Convert memeory size from bytes to most understandable multiple of bytes.
        /// </summary>
        /// <param name="value">Memory size in bytes</param>
        /// <returns>Converted memory size to most understandable multiple of bytes (KB,MB,GB)</returns>
        private static string GetMemorySizeString(ulong value)
        {
            // Pads the text to at least seven characters so the columns line up across log lines.
            return string.Format(CultureInfo.InvariantCulture, "{0,7}", DataSizeToString.GetByteSizeText(value));
        }

        /// <summary>
        /// Log how many handles are currently being used in the current process
        /// and raise a warning if this is higher than it should be for a CAF process
        /// </summary>        
        private static void LogHandleUsage()
        {
            using (Process process = Process.GetCurrentProcess())
            {
                int handleCount = process.HandleCount;
                // 10,000 handles is the limit at which the log level moves from Info to Warn.
                if (handleCount < 10000)
                {
                    Log.Info("Handle count: {0}", handleCount);
                }
                else
                {
                    Log.Warn("Handle count: {0}", handleCount);
                }
            }
        }

        /// <summary>
        /// Logs how many total Gui handles are being used by the current process and raise a warning if this is higher than it should be for a CAF process
        /// </summary>
        [SuppressMessage("Microsoft.Reliability", "CA2001:AvoidCallingProblematicMethods", MessageId = "System.Diagnostics.Process.get_HandleCount", Justification = "Reviewed before release. There is an overload that accepts an IntPtr and does not result in this Cat.2 warning.")]
        private static void LogGuiHandleUsage()
        {
            using (Process process = Process.GetCurrentProcess())
            {
                // Flag 0 asks for the GDI object count and flag 1 for the USER object count of
                // this process.
                int numGdiHandles = NativeMethods.GetGuiResources(process.Handle, GdiObjectsFlag);
                int numUserHandles = NativeMethods.GetGuiResources(process.Handle, UserObjectsFlag);

                // Both the GDI and USER counts warn from 9,500 upward.
                if (numGdiHandles < 9500)
                {
                    Log.Info("GDI Handle count: {0}", numGdiHandles);
                }
                else
                {
                    Log.Warn("GDI Handle count: {0}", numGdiHandles);
                }

                if (numUserHandles < 9500)
                {
                    Log.Info("User Handle count: {0}", numUserHandles);
                }
                else
                {
                    Log.Warn("User Handle count: {0}", numUserHandles);
                }
            }
        }

        private static void LogProcessThreads()
        {
            using (Process process = Process.GetCurrentProcess())
            {
                int threadCount = process.Threads.Count;
                // 1,500 threads is the limit at which the log level moves from Info to Warn.
                if (threadCount < 1500)
                {
                    Log.Info("Process threads: {0}", threadCount);
                }
                else
                {
                    Log.Warn("Process threads: {0}", threadCount);
                }
            }
        }

        /// <summary>
        /// This is used to log how many threads in the framework worker thread pool and 
        /// async IO thread pool are available to use.
        /// </summary>
        private static void LogFrameworkThreadPoolUsage()
        {
            int availableWorkerThreads;
            int availableCompletionPortThreads;
            ThreadPool.GetAvailableThreads(out availableWorkerThreads, out availableCompletionPortThreads);

            // The thread pool maximum is much larger in a 64-bit process, so the worker-thread
            // limit depends on bitness; completion port threads always use 950.
            var warnThreshold = Environment.Is64BitProcess ? 32500 : 800;
            // Few available threads means the pool is nearly exhausted, so the warning fires when
            // either count is at or below its limit.
            if ((availableWorkerThreads > warnThreshold) && (availableCompletionPortThreads > 950))
            {
                Log.Info("Available Worker Threads: {0} and Async IO Threads: {1}", 
                    availableWorkerThreads, availableCompletionPortThreads);
            }
            else
            {
                Log.Warn("Available Worker Threads: {0} and Async IO Threads: {1}", 
                    availableWorkerThreads, availableCompletionPortThreads);
            }
        }

        /// <summary>
        /// Log the number of application-defined tasks currently running and the maximum number of application-defined 
        /// tasks that have ever been running at the same time in this instance of the application.
        /// </summary>
        private static void LogApplicationThreadPoolUsage()
        {
            int currentTaskCount, maxTaskCounter;
            LongRunningTask.GetTaskCounters(out currentTaskCount, out maxTaskCounter);

            Log.Info("LongRunningTask Current Tasks: {0}, Peak Tasks: {1}", currentTaskCount, maxTaskCounter);
        }
        
        /// <summary>
        /// Log information system overall AND current process CPU usage
        /// </summary>
        /// <param name="logToDisk">indicate whether log CPU usage information to disk</param>
        private void LogCpuUsage(bool logToDisk)
        {
            LogProcessCpuUsage(logToDisk);
            LogCpuUsagePerCpu(logToDisk);
        }

        /// <summary>
        /// Log information system overall AND current process CPU usage
        /// </summary>
        /// <param name="logToDisk">indicate whether log CPU usage information to disk</param>
        private void LogProcessCpuUsage(bool logToDisk)
        {
            // Either counter may be null when creation failed in InitializePerformanceCounters;
            // then nothing about CPU is logged.
            if ((currentProcessCpuUsageCounter == null) || (totalCpuUsageCounter == null))
            {
                Log.Error("LogProcessCpuUsage - Unable to log CPU usage since pcCurrentProcessCpuUsage or pcTotalCpuUsage == null");
                return;
            }

            // The WMI counter computes rates from two consecutive samples, so this sample pairs
            // with the one taken at creation or on the previous iteration.
            currentProcessCpuUsageCounter.Next();

            var totalCpuUtilization = totalCpuUsageCounter.NextValue();
            // The raw process time counts across all logical processors, so dividing by the
            // processor count scales it to a share of the whole machine; for example 200% on 8
            // processors logs as 25%.
            var currentProcessCpuUtilization = currentProcessCpuUsageCounter.GetValue(CounterNamePercentProcessorTime) / SystemInformation.NumberOfLogicalProcessors;
            var currentProcessId = GetCurrentProcessId();

            if (logToDisk)
            {
                // Warn when total CPU is at or above 90%.
                if (totalCpuUtilization < 90)
                {
                    Log.Info("Total CPU usage: {0:F2}%,\tCurrentProcess {1:F2}%, Id={2}.",
                        totalCpuUtilization, currentProcessCpuUtilization, currentProcessId);
                }
                else
                {
                    Log.Warn("Total CPU usage: {0:F2}%,\tCurrentProcess {1:F2}%, Id={2}.",
                        totalCpuUtilization, currentProcessCpuUtilization, currentProcessId);
                }
            }
        }

        /// <summary>
        /// Log CPU usage for each process
        /// </summary>
        /// <param name="logToDisk">indicate whether log CPU usage information to disk</param>
        private void LogCpuUsagePerCpu(bool logToDisk)
        {
            if (!logToDisk)
            {
                return;
            }

            var builder = new StringBuilder("Total CPU usage per CPU:");

            // The list has one slot per logical processor; a slot is null when that processor's
            // counter could not be created, and it is logged as Unavailable.
            for (int i = 0; i < totalCpuUsagePerCpuCounter.Count; i++)
            {
                if (totalCpuUsagePerCpuCounter[i] != null)
                {
                    builder.AppendFormat(CultureInfo.InvariantCulture, " {0}={1:F2}%", i, totalCpuUsagePerCpuCounter[i].NextValue());
                }
                else
                {
                    builder.AppendFormat(CultureInfo.InvariantCulture, " {0}=Unavailable", i);
                }
            }

            Log.Info(builder.ToString());
        }

        /// <summary>
        /// Log network usage for each NIC.
        /// </summary>
        /// <remarks>NIC's are removed and added based on their current state to better support hardware that dynamically overrides network interfaces'
        /// MAC addresses based on runtime selected hardware configurations. Examples of such hardware are Cisco Unified Computing System (UCS) blades.</remarks>
        private void LogNetworkUsage()
        {
            if (networkUsagePerInterfaceCounters == null)
            {
                Log.Error("LogNetworkUsage - Unable to log network usage since pcNetworkUsagePerInterface == null");
                return;
            }

            // The keys are copied so the dictionary can be changed below while this list is used
            // for comparison.
            var oldInterfaces = new List<string>(networkUsagePerInterfaceCounters.Keys);

            foreach (var oldInterface in oldInterfaces)
            {
                // Every known interface takes a sample first, so interfaces that survive this
                // iteration have a fresh pair of samples to compute rates from below.
                networkUsagePerInterfaceCounters[oldInterface].Next();                
            }

            // Leaving this as an IList so it works with the Contains extension method.
            var currentInterfaceNames = SystemInformation.NetworkInterfaceNames;
            var removedInterfaces = new List<string>();
            var addedInterfaces = new List<string>();

            // If the old interface no longer exists, we should stop and dispose the performance counter for it.
            foreach (var interfaceName in oldInterfaces)
            {
                if (!currentInterfaceNames.Contains(interfaceName))
                {
                    removedInterfaces.Add(interfaceName);
                    networkUsagePerInterfaceCounters[interfaceName].Dispose();
                    // The entry is nulled before removal, so nothing left holding this slot sees
                    // the disposed counter.
                    networkUsagePerInterfaceCounters[interfaceName] = null;
                    networkUsagePerInterfaceCounters.Remove(interfaceName);
                    Log.Info("NetIf '{0}': Removed", interfaceName);
                }
            }

            // If there is a new interface, we should join and start the performance counter for it.
            foreach (var interfaceName in currentInterfaceNames)
            {
                if (!oldInterfaces.Contains(interfaceName))
                {
                    var networkCounter = GetNetworkPerformanceCounter(interfaceName);
                    if (networkCounter == null)
                    {
                        continue;
                    }

                    addedInterfaces.Add(interfaceName);
                    networkUsagePerInterfaceCounters.Add(interfaceName, networkCounter);
                    // A new interface gets its first sample now so the next iteration can compute
                    // rates from it; it is not logged in this iteration.
                    networkUsagePerInterfaceCounters[interfaceName].Next();
                    Log.Info("NetIf '{0}': Added", interfaceName);
                }
            }

            // Only log if we haven't removed or added that interface in this log iteration (we just started computing stats for it and they won't be accurate).
            foreach (var oldInterface in oldInterfaces)
            {
                // Interfaces absent from oldInterfaces never reach this loop, and removed ones are
                // skipped because their counters are already disposed and gone from the
                // dictionary.
                if (!removedInterfaces.Contains(oldInterface) && !addedInterfaces.Contains(oldInterface))
                {
                    var counter = networkUsagePerInterfaceCounters[oldInterface];

                    // Rates come from the interval between the sample taken at the top of the
                    // method and the one taken on the previous iteration or at creation.

                    // CurrentBandwidth holds long.MaxValue when the interface reports no
                    // bandwidth, and that value is shown as "Not available" instead of as a rate.
                    var currentBandwidth = (long)counter.GetValue(CounterNameCurrentBandwidth);

                    Log.Info("NetIf '{0}': Sent: {1} Recv: {2}, Total: {3}, Current bandwidth: {4}",
                        oldInterface,
                        DataRateToString.GetBitrateText((long)counter.GetValue(CounterNameBytesSentPerSec) * BitsPerByte),
                        DataRateToString.GetBitrateText((long)counter.GetValue(CounterNameBytesReceivedPerSec) * BitsPerByte),
                        DataRateToString.GetBitrateText((long)counter.GetValue(CounterNameBytesTotalPerSec) * BitsPerByte),
                        currentBandwidth != CurrentBandwidthNotAvailable ? DataRateToString.GetBitrateText(currentBandwidth) : "Not available");
                }
            }
        }

        /// <summary>
        /// Log physical disk metrics.
        /// </summary>
        /// <remarks>Disks are removed and added based on their current state to better support hardware that dynamically adds and removes storage. Examples of such hardware are Cisco Unified Computing System (UCS).</remarks>
        private void LogPhysicalDiskUsage()
        {
            // Disk names that appeared since the last iteration get monitors here; names already
            // monitored are skipped by Except.
            var monitoredDisks = from diskMonitor in physicalDiskMonitors select diskMonitor.InstanceName;
            var newDisks = PhysicalDiskMonitor.DiskNames.Except(monitoredDisks);

            InitializePhysicalDiskMonitors(newDisks);

            // Note that the calls to ToArray here are intentional - we want to freeze the collection so we can modify it while we iterate.
            foreach (var diskMonitor in physicalDiskMonitors.ToArray())
            {
                try
                {
                    var instanceName = diskMonitor.InstanceName;
                    var readQueueLength = diskMonitor.ReadQueueLength;
                    var writeQueueLength = diskMonitor.WriteQueueLength;

                    // Assume we are hitting a bottleneck if queue length exceeds the threshold.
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
                catch (InvalidOperationException e)
                {
                    Log.Warn("Physical disk '{0}': No information available: {1}", diskMonitor.InstanceName, e.Message);
                    diskMonitor.Dispose();
                    physicalDiskMonitors.Remove(diskMonitor);
                }               
            }
        }

        /// <summary>
        /// Log logical disk metrics.
        /// </summary>
        /// <remarks>Disks are removed and added based on their current state to better support hardware that dynamically adds and removes storage. Examples of such hardware are Cisco Unified Computing System (UCS).</remarks>
        private void LogLogicalDiskUsage()
        {
            var monitoredDisks = from diskMonitor in logicalDiskMonitors select diskMonitor.InstanceName;
            var newDisks = LogicalDiskMonitor.DiskNames.Except(monitoredDisks);

            InitializeLogicalDiskMonitors(newDisks);

            // Note that the calls to ToArray here are intentional - we want to freeze the collection so we can modify it while we iterate.
            foreach (var diskMonitor in logicalDiskMonitors.ToArray())
            {
                try
                {
                    Log.Info(
                        "Logical disk '{0}': Disk Read Bytes/sec: {1}, Disk Write Bytes/sec: {2}, Free Space: {3}%, Available: {4}",
                        diskMonitor.InstanceName, DataRateToString.GetByteRateText((ulong)diskMonitor.ReadBytesPerSecond),
                        DataRateToString.GetByteRateText((ulong)diskMonitor.WriteBytesPerSecond),
                        Math.Round(diskMonitor.PercentFreeSpace), GetMemorySizeString(diskMonitor.FreeBytes));
                }
                catch (InvalidOperationException e)
                {
                    Log.Warn("Logical disk '{0}': No information available: {1}", diskMonitor.InstanceName, e.Message);
                    diskMonitor.Dispose();
                    logicalDiskMonitors.Remove(diskMonitor);
                }
            }
        }

        /// <summary>
        /// Log the total number of exceptions thrown per second.  This is a useful gross measure for determining if
        /// memory leaks might be due to the CLR retaining exceptions and the stack traces and handles they reference.
        /// In addition to logging, we will install a first-chance exception event handler to get called for only
        /// a small percentage of the first-chance exceptions to reduce the performance impact. Our handler will
        /// then just log the exception information along with the stack trace to help diagnose where we might be
        /// allowing leaks.
        /// </summary>
        private void LogThrownExceptions()
        {
            if (thrownExceptionsCounter != null)
            {
                float thrownExceptions = thrownExceptionsCounter.NextValue();
                Log.Info("Total number thrown exceptions: {0}", thrownExceptions);

                //Totals for .NET CLR exception counters seem to stop incrementing at 2,147,483,642 so we will just use this to set
                //thresholds and log when we are hitting a really big number.
                if (!hasExceededExceptionLimit && thrownExceptions > TotalNumberExceptionsLoggingLimit)
                {
                    hasExceededExceptionLimit = true;

                    // The generator is shared by the handler, which can run on any thread that
                    // throws.
                    var randomNumberGenerator = new Random();
                    AppDomain.CurrentDomain.FirstChanceException += 
                        (sender, eventArgs) =>
                            {
                                // Only log 1 out of every 10 million.
                                if (randomNumberGenerator.Next(1, 10 * 1000 * 1000).Equals(42))
                                {
                                    Log.Debug("FCE: {0}", eventArgs.Exception);       
                                }                                
                            };
                }
            }
        }

        /// <summary>
        /// Log exception and resource usage.
        /// </summary>
        private void LogCustomResources()
        {
            if (resourceLogProviders == null)
            {
                return;
            }

            // Ignore any providers that do not provide an entry.
            var logStrings = from provider in resourceLogProviders
                             let entries = provider.GetLogEntries()
                             where entries != null
                             from entry in entries
                             where !string.IsNullOrWhiteSpace(entry)
                             select entry;

            // Log all entries.
            foreach (var entry in logStrings)
            {
                Log.Info(entry);
            }
        }

        /// <summary>
        /// Log the garbage collection mode for troubleshooting the GC behavior of the process.
        /// </summary>
        private static void LogGarbageCollectionModes()
        {
            string garbageCollectorMode = System.Runtime.GCSettings.IsServerGC ? "server" : "workstation";
            Log.Info("Garbage collection is running in {0} mode with a max of {1} generations",
                     garbageCollectorMode, GC.MaxGeneration);
        }

        /// <summary>
        /// Log all monitor settings in the monitor settings object passed to the constructor.
        /// </summary>
        private void LogMonitorSettings()
        {
            LogSetting("CPU usage monitoring is {0}.", settings.IsMonitoringCpu);
            LogSetting("Disk monitoring is {0}.", settings.IsMonitoringDisks);
            LogSetting("Handles monitoring is {0}.", settings.IsMonitoringHandles);
            LogSetting("Memory usage monitoring is {0}.", settings.IsMonitoringMemory);            
            LogSetting("Network usage monitoring is {0}.", settings.IsMonitoringNetwork);
            LogSetting("Threads monitoring is {0}.", settings.IsMonitoringThreads);
        }

        /// <summary>
        /// Log the setting with the boolean status converted into "enabled" or "disabled" strings.
        /// </summary>
        /// <param name="message">format string that includes {0} for the "enabled" or "disabled" text</param>
        /// <param name="isEnabled">true to log enabled or false to log disabled</param>
        private static void LogSetting(string message, bool isEnabled)
        {
            Log.Info(message, isEnabled ? "enabled" : "disabled");
        }

        /// <summary>
        /// Initialize performance counters
        /// </summary>
        private void InitializePerformanceCounters()
        {
            // Any of these may be left null when creation fails; the logging methods check for
            // null before using them.
            totalAvailableMemoryCounter = TryCreatePerformanceCounter("Memory", "Available Bytes");
            percentCommittedBytesInUseCounter = TryCreatePerformanceCounter("Memory", CounterNamePercentCommittedBytesInUse);
            
            // Usually you want to monitor the current process so you want to use "MemoryWorkingSet"
            totalProcessesWorkingSetCounter = TryCreatePerformanceCounter("Process", "Working Set", "_Total");
            
            totalCpuUsageCounter = TryCreatePerformanceCounter("Processor", "% Processor Time", "_Total");
            totalCpuUsagePerCpuCounter = new List<PerformanceCounter>();

            // Counter instance names for the processors are "0", "1", … formatted in the invariant
            // culture to match the counter instances.
            for (var i = 0; i < SystemInformation.NumberOfLogicalProcessors; i++)
            {
                var counter = TryCreatePerformanceCounter("Processor", "% Processor Time",
                                                          i.ToString(CultureInfo.InvariantCulture));
                totalCpuUsagePerCpuCounter.Add(counter);
            }

            // The process instance is found by IDProcess, not by name, because process instance
            // names such as "app#1" can change while the service runs.
            currentProcessCpuUsageCounter = TryCreateWmiPerformanceCounter("Win32_PerfRawData_PerfProc_Process", 
                new List<CounterDescription> { new CounterDescription(CounterNamePercentProcessorTime, PerformanceCounterType.Timer100Ns) }, 
                "Name", true, 
                "IDProcess", GetCurrentProcessId().ToString(CultureInfo.InvariantCulture));


            // Create and initialize a network usage counter for each NIC.
            networkUsagePerInterfaceCounters = new SortedDictionary<string, WmiPerformanceCounter>();

            foreach (var interfaceName in SystemInformation.NetworkInterfaceNames)
            {
                // Interface names may repeat; only the first gets a counter, since the dictionary
                // key must be unique.
                if (!networkUsagePerInterfaceCounters.ContainsKey(interfaceName))
                {
                    var networkCounter = GetNetworkPerformanceCounter(interfaceName);

                    if (networkCounter != null)
                    {
                        networkUsagePerInterfaceCounters.Add(interfaceName, networkCounter);
                    }
                }
                else
                {
                    Log.Error(
                        "Could not create WmiPerformanceCounter for network interface '{0}'. A WmiPerformanceCounter for a network interface with the same name already exists.",
                        interfaceName);
                }
            }

            // Try to locate the thread and exception performance counter instances.
            var exceptionPerformanceCounterCategory = new PerformanceCounterCategory(".NET CLR Exceptions");

            string exceptionInstanceName;

            // Instance lookup can throw when the category cannot be read; the exception counter
            // then stays null and exceptions are not logged.
            try
            {
                exceptionInstanceName = GetInstanceName(exceptionPerformanceCounterCategory);
            }
            catch (InvalidOperationException e)
            {
                Log.Info("Could not get instances for category {0}: {1}", ".NET CLR Exceptions", e);
                exceptionInstanceName = null;
            }

            if (exceptionInstanceName != null)
            {
                thrownExceptionsCounter = TryCreatePerformanceCounter(".NET CLR Exceptions",
                                                                           "# of Exceps Thrown", exceptionInstanceName);
            }

            // Disk monitors are created last so the lists exist before the first
            // LogPhysicalDiskUsage or LogLogicalDiskUsage call reads them.
            InitializePhysicalDiskMonitors();
            InitializeLogicalDiskMonitors();
        }

        private void InitializePhysicalDiskMonitors()
        {
            var physicalDiskNames = PhysicalDiskMonitor.DiskNames;
            // The list is replaced, not cleared, so calling this again drops earlier monitors
            // without disposing them.
            physicalDiskMonitors = new List<PhysicalDiskMonitor>();
            InitializePhysicalDiskMonitors(physicalDiskNames);
        }

        private void InitializePhysicalDiskMonitors(IEnumerable<string> physicalDiskNames)
        {
            foreach (var physicalDiskName in physicalDiskNames)
            {
                var monitor = new PhysicalDiskMonitor(physicalDiskName);

                try
                {
                    monitor.Initialize();
                }
                catch (DiagnosticsException e)
                {
                    Log.Error("Could not create physical disk monitor for {0}: {1}", physicalDiskName, e);
                    monitor.Dispose();
                }

                // A monitor that failed to initialize is still added, so the logging loop tries
                // it, catches the error, and removes it.
                physicalDiskMonitors.Add(monitor);
            }
        }

        private void InitializeLogicalDiskMonitors()
        {
            var logicalDiskNames = LogicalDiskMonitor.DiskNames;
            logicalDiskMonitors = new List<LogicalDiskMonitor>();
            InitializeLogicalDiskMonitors(logicalDiskNames);
        }

        private void InitializeLogicalDiskMonitors(IEnumerable<string> logicalDiskNames)
        {
            foreach (var logicalDiskName in logicalDiskNames)
            {
                var monitor = new LogicalDiskMonitor(logicalDiskName);

                try
                {
                    monitor.Initialize();
                }
                catch (DiagnosticsException e)
                {
                    Log.Error("Could not create logical disk monitor for {0}: {1}", logicalDiskName, e);
                    monitor.Dispose();
                }

                // Added even after a failed Initialize so the logging loop drops it, and a later
                // scan does not treat the name as new while it remains listed.
                logicalDiskMonitors.Add(monitor);
            }
        }

        private static WmiPerformanceCounter GetNetworkPerformanceCounter(string interfaceName)
        {
            return TryCreateWmiPerformanceCounter("Win32_PerfRawData_Tcpip_NetworkInterface",
                                                  new List<CounterDescription>
                                                      {
                                                          new CounterDescription(CounterNameBytesSentPerSec, PerformanceCounterType.RateOfCountsPerSecond32),
                                                          new CounterDescription(CounterNameBytesReceivedPerSec, PerformanceCounterType.RateOfCountsPerSecond32),
                                                          new CounterDescription(CounterNameBytesTotalPerSec, PerformanceCounterType.RateOfCountsPerSecond64),
                                                          new CounterDescription(CounterNameCurrentBandwidth, PerformanceCounterType.NumberOfItems32)
                                                      }, 
                                                  "Name", false, "Name", interfaceName);
        }

        /// <summary>
        /// Attempt to create a Wmi Performance Counter some of the things that might go wrong are:
        /// 1. core WMI services are missing or have been disabled, or access to them is denied.
        /// </summary>
        /// <remarks>Certain WMI providers are not installed by default with Windows 7, including but not limited to 
        /// providers handling information for processes, threads, and TCPIP network interfaces. This is the reason it 
        /// is currently difficult to test this method in an automated fashion.</remarks>
        private static WmiPerformanceCounter TryCreateWmiPerformanceCounter(string categoryName, IList<CounterDescription> counters, string keyName, bool isKeyVolatile, string instanceName, string instanceValue)
        {
            WmiPerformanceCounter wmiPerformanceCounter = null;
            try
            {
                wmiPerformanceCounter = new WmiPerformanceCounter(categoryName, counters, keyName, isKeyVolatile, instanceName, instanceValue);
                // A first sample is taken at creation, so the first Next in the logging loop
                // already yields a rate.
                wmiPerformanceCounter.Next();
            }
            catch (Exception e) when (e.IsNotFatal())
            {
                Log.Error(() => string.Format(CultureInfo.InvariantCulture, "Unable to create WmiPerformanceCounter. categoryName='{0}', counters='{1}', keyName='{2}', isKeyVolatile='{3}', instanceName='{4}', instanceValue='{5}'. Exception={6}.", categoryName, string.Join("; ", counters.Select(counter => counter.Name).ToArray()), keyName, isKeyVolatile, instanceName, instanceValue, e));
            }
            // Returns null when the counter cannot be created; fatal exceptions reach the caller.
            return wmiPerformanceCounter;
        }

        /// <summary>
        /// Attempt to create a performance counter without an instance name. Some of the things that might go wrong are:
        /// 1. core performance counters are missing or corrupt.
        /// </summary>
        /// <remarks>Certain counters, when missing or corrupt whether because of inherent defects in the collector or 
        /// by other means outside the control of the developer (e.g. the machine's administrator as changed the contextual 
        /// permissions on the collector's registry key) are undetectable by means other than those the library offers, 
        /// which do not offer any extensible mechanisms to introspect defects in the collector.</remarks>
        [SuppressMessage("Microsoft.Naming", "CA1806:DoNotIgnoreMethodResults", Justification = "Intentional data for PerformanceCounter casting purposes.")]
        private static PerformanceCounter TryCreatePerformanceCounter(string categoryName, string counterName)
        {
            PerformanceCounter counter = null;

            try
            {
                counter = new PerformanceCounter(categoryName, counterName, true);
                // The first NextValue of a rate counter always returns 0, so this call primes it
                // and also surfaces a missing counter here instead of later.
                counter.NextValue();
            }
            catch (InvalidOperationException e)
            {
                Log.Error("Problems creating registry values. categoryName='{0}', counterName='{1}'. Exception={2}.", categoryName, counterName, e);
            }
            catch (Exception e) when (e.IsNotFatal())
            {
                Log.Error("Unable to create PerformanceCounter. categoryName='{0}', counterName='{1}'. Exception={2}.", categoryName, counterName, e);
            }

            return counter;
        }

        /// <summary>
        /// Attempt to create a performance counter with an instance name. Some of the things that might go wrong are:
        /// 1. core performance counters are missing or corrupt.
        /// </summary>
        /// <remarks>Certain counters, when missing or corrupt whether because of inherent defects in the collector or 
        /// by other means outside the control of the developer (e.g. the machine's administrator as changed the contextual 
        /// permissions on the collector's registry key) are undetectable by means other than those the library offers, 
        /// which do not offer any extensible mechanisms to introspect defects in the collector.</remarks>
        [SuppressMessage("Microsoft.Naming", "CA1806:DoNotIgnoreMethodResults", Justification = "Intentional data for PerformanceCounter casting purposes.")]
        private static PerformanceCounter TryCreatePerformanceCounter(string categoryName, string counterName, string instanceName)
        {
            PerformanceCounter counter = null;
            try
            {
                counter = new PerformanceCounter(categoryName, counterName, instanceName, true);
                // Primes the counter as in the overload above, so a bad instance name fails here
                // and returns null.
                counter.NextValue();
            }
            catch (InvalidOperationException e)
            {
                Log.Error("Problems creating registry values. categoryName='{0}', counterName='{1}'. Exception={2}.", categoryName, counterName, e);
            }
            catch (Exception e) when (e.IsNotFatal())
            {
                Log.Error("Unable to create PerformanceCounter. categoryName='{0}', counterName='{1}', instanceName='{2}'. Exception={3}.", categoryName, counterName, instanceName, e);
            }
            return counter;
        }

        /// <summary>
        /// Finds the instance for this process by comparing each instance's process ID with the
        /// current one; returns null if none matches.
        /// </summary>
        private static string GetInstanceName(PerformanceCounterCategory category)
        {
            var instances = category.GetInstanceNames();

            var currentProcessId = GetCurrentProcessId();
            foreach (var instance in instances)
            {
                // "_Global_" is the aggregate instance of the CLR categories and has no process
                // behind it, so it is skipped.
                if (instance != "_Global_")
                {
                    // The CLR category has no process ID of its own, so each instance name is
                    // looked up in the Process category to read its ID.
                    using (var processIdCounter = new PerformanceCounter("Process", "ID Process", instance, true))
                    {
                        if ((int)processIdCounter.RawValue == currentProcessId)
                        {
                            return instance;
                        }
                    }
                }
            }
            return null;
        }

        private static int GetCurrentProcessId()
        {
            using (var process = Process.GetCurrentProcess())
            {
                return process.Id;
            }
        }
    }
}
