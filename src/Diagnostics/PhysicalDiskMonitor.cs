/*
 * Samples the average read and write queue lengths from the PhysicalDisk category for the instance
 * named in the constructor. It follows the base class order of Initialize first, then reads.
 * DiskNames lists instance names without "_Total".
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using CA.Core.OS;

namespace CA.Core.Diagnostics;

public class PhysicalDiskMonitor : PerformanceMonitor
{
    private static readonly string physicalDiskText = "PhysicalDisk";
    private PerformanceCounter readQueueLengthPerformanceCounter;
    private PerformanceCounter writeQueueLengthPerformanceCounter;

    public PhysicalDiskMonitor(string name)
        : base(name)
    {
    }

    /// <summary>
    /// Queried afresh on every access.
    /// </summary>
    public static IList<string> DiskNames => new ManagementObjectQuery<string>("Win32_PerfFormattedData_PerfDisk_PhysicalDisk", "Name").TryGet().Where(diskName => diskName != "_Total").ToList();

    /// <summary>
    /// Each read takes a new sample through NextValue; reading before Initialize throws
    /// InvalidOperationException.
    /// </summary>
    public float ReadQueueLength
    {
        get
        {
            VerifyInitialized();
            return readQueueLengthPerformanceCounter.NextValue();
        }
    }

    public float WriteQueueLength
    {
        get
        {
            VerifyInitialized();
            return writeQueueLengthPerformanceCounter.NextValue();
        }
    }

    public override void Initialize()
    {
        VerifyNotInitialized();

        // If the second counter fails, the first stays recorded for disposal and IsInitialized
        // stays false.
        readQueueLengthPerformanceCounter = CreatePerformanceCounter(physicalDiskText, "Avg. Disk Read Queue Length");
        writeQueueLengthPerformanceCounter = CreatePerformanceCounter(physicalDiskText, "Avg. Disk Write Queue Length");

        IsInitialized = true;
    }
}
