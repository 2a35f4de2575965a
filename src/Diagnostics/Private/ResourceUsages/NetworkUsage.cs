/*
 * Tracks send, receive and total byte rates and link bandwidth for each network interface through
 * one WMI-backed counter object per interface name. Initialize creates counters for the interfaces
 * present at start. Each LogResourceValues call first samples every known counter, then reconciles
 * the set with the current interface names: vanished interfaces are disposed and removed, new ones
 * get a counter and a first sample. Only interfaces known before the call that still exist are
 * logged, so a new interface is first reported on the following call, once two samples exist. No
 * telemetry is produced.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Telvonex.Core.Logging;
using CA.Core.OS;
using CA.Core.Telemetering;
using CA.Core.Text;

namespace CA.Core.Diagnostics.Private.ResourceUsages
{
    internal class NetworkUsage : IResourceUsage
    {
        // The Current Bandwidth is 0x7FFFFFFFFFFFFFFF when 
        // the bandwidth information isn't available.
        private const long CurrentBandwidthNotAvailable = 9223372036854775807;

        private const string CounterNameBytesSentPerSec = "BytesSentPerSec";
        private const string CounterNameBytesReceivedPerSec = "BytesReceivedPerSec";
        private const string CounterNameBytesTotalPerSec = "BytesTotalPerSec";
        private const string CounterNameCurrentBandwidth = "CurrentBandwidth";

        /// <summary>
        /// Rates are read in bytes per second and multiplied by 8 to report bits per second.
        /// </summary>
        private const int BitsPerByte = 8;

        /// <summary>
        /// Keyed by interface name and kept sorted, so log lines follow name order; each counter is
        /// disposed when its interface disappears.
        /// </summary>
        private readonly SortedDictionary<string, WmiPerformanceCounter> networkUsagePerInterfaceCounters = new SortedDictionary<string, WmiPerformanceCounter>();

        public void Initialize(int processId, bool isWmiMonitoringDisabled)
        {
            if (isWmiMonitoringDisabled)
            {
                Log.Info("Network usage monitoring is disabled.");
                return;
            }

            foreach (var networkInterfaceName in SystemInformation.NetworkInterfaceNames)
            {
                // A name listed twice keeps its first counter; later duplicates are logged as
                // errors.
                if (!networkUsagePerInterfaceCounters.ContainsKey(networkInterfaceName))
                {
                    var counter = GetNetworkPerformanceCounter(networkInterfaceName);
                    // A failed creation leaves the name out of the dictionary, so
                    // LogResourceValues treats it as new and retries it on every call.
                    if (counter != null)
                    {
                        networkUsagePerInterfaceCounters.Add(networkInterfaceName, counter);
                    }
                }
                else
                {
                    Log.Error(
                        "Could not create WmiPerformanceCounter for network interface '{0}'. A WmiPerformanceCounter for a network interface with the same name already exists.",
                        networkInterfaceName);
                }
            }

            Log.Info("Network usage monitoring is enabled.");
        }

        public TelemetryProperties GetTelemetryProperties(Process process, bool isWmiMonitoringDisabled)
        {
            return null;
        }

        public void LogResourceValues(Process process, bool isWmiMonitoringDisabled)
        {
            if (isWmiMonitoringDisabled)
            {
                return;
            }

            // Snapshot of the keys taken before the dictionary changes below; it stands for the
            // interfaces known before this call.
            var allNetIfsLastAdded = new List<string>(networkUsagePerInterfaceCounters.Keys);
            foreach (var netIfName in allNetIfsLastAdded)
            {
                // Rates come from the interval between this sample and the one taken on the
                // previous call or at creation.
                networkUsagePerInterfaceCounters[netIfName].Next();
            }

            var allNetIfsNow = SystemInformation.NetworkInterfaceNames;

            // Remove network interfaces
            var removedNetIfs = new List<string>();
            foreach (var netIfName in allNetIfsLastAdded)
            {
                if (!allNetIfsNow.Contains(netIfName))
                {
                    removedNetIfs.Add(netIfName);

                    // The counter is disposed before its entry is dropped.
                    networkUsagePerInterfaceCounters[netIfName].Dispose();
                    networkUsagePerInterfaceCounters[netIfName] = null;

                    networkUsagePerInterfaceCounters.Remove(netIfName);

                    Log.Info("NetIf '{0}': Removed", netIfName);
                }
            }

            // Add new network interfaces
            var newNetIfs = new List<string>();
            foreach (var netIfName in allNetIfsNow)
            {
                // Besides not being in the snapshot, the name must not already be a key, which
                // also covers a name listed twice in allNetIfsNow.
                if (!allNetIfsLastAdded.Contains(netIfName) && !networkUsagePerInterfaceCounters.ContainsKey(netIfName))
                {
                    newNetIfs.Add(netIfName);

                    var counter = GetNetworkPerformanceCounter(netIfName);
                    if (counter != null)
                    {
                        networkUsagePerInterfaceCounters.Add(netIfName, counter);
                        // A first sample is taken at once so that the next call's Next has an
                        // interval to compute rates from.
                        counter.Next();

                        Log.Info("NetIf '{0}': Added", netIfName);
                    }
                }
            }

            // List all valid network interfaces
            foreach (var netIfName in allNetIfsLastAdded)
            {
                // Skips interfaces removed in this call; the rest were sampled at the start of the
                // call.
                if (!removedNetIfs.Contains(netIfName) && !newNetIfs.Contains(netIfName))
                {
                    var wmiPerformanceCounter = networkUsagePerInterfaceCounters[netIfName];

                    // long.MaxValue shows as "Not available"; any other bandwidth goes to
                    // GetBitrateText as-is, while rates are converted, e.g. 125,000 bytes sent per
                    // second becomes 1,000,000 bits.
                    var currentBandWidth = (long)wmiPerformanceCounter.GetValue(CounterNameCurrentBandwidth);

                    Log.Info(
                        "NetIf '{0}': Sent: {1} Recv: {2}, Total: {3}, Current bandwidth: {4}",
                        netIfName,
                        DataRateToString.GetBitrateText((long)wmiPerformanceCounter.GetValue(CounterNameBytesSentPerSec) * BitsPerByte),
                        DataRateToString.GetBitrateText((long)wmiPerformanceCounter.GetValue(CounterNameBytesReceivedPerSec) * BitsPerByte),
                        DataRateToString.GetBitrateText((long)wmiPerformanceCounter.GetValue(CounterNameBytesTotalPerSec) * BitsPerByte),
                        currentBandWidth != CurrentBandwidthNotAvailable ? DataRateToString.GetBitrateText(currentBandWidth) : "Not available");
                }
            }
        }

        private static WmiPerformanceCounter GetNetworkPerformanceCounter(string interfaceName)
        {
            // Asks the WMI raw TCP/IP network interface class for the four named counters for the
            // instance matching the interface name; the counter types tell how each raw value
            // becomes a reading. Callers treat a null result as a failed creation.
            return ResourceUsageHelpers.TryCreateWmiPerformanceCounter(
                "Win32_PerfRawData_Tcpip_NetworkInterface",
                new List<CounterDescription>
                    {
                        new CounterDescription(CounterNameBytesSentPerSec, PerformanceCounterType.RateOfCountsPerSecond32),
                        new CounterDescription(CounterNameBytesReceivedPerSec, PerformanceCounterType.RateOfCountsPerSecond32),
                        new CounterDescription(CounterNameBytesTotalPerSec, PerformanceCounterType.RateOfCountsPerSecond64),
                        new CounterDescription(CounterNameCurrentBandwidth, PerformanceCounterType.NumberOfItems32)
                    },
                "Name",
                false,
                "Name",
                interfaceName);
        }
    }
}
