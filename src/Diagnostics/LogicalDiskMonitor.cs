/*
 * Reads throughput and free-space counters from the LogicalDisk category for the disk instance
 * named in the constructor. Initialize must run exactly once before any property is read. Each
 * property read calls NextValue and so takes a fresh sample. DiskNames lists the available
 * instance names, leaving out the aggregate "_Total".
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using CA.Core.OS;

namespace CA.Core.Diagnostics;

public class LogicalDiskMonitor : PerformanceMonitor
{
    private const ulong MegabyteToBytes = 1024 * 1024;
    private static readonly string logicalDiskText = "LogicalDisk";
    private PerformanceCounter readBytesPerSecondPerformanceCounter;
    private PerformanceCounter writeBytesPerSecondPerformanceCounter;
    private PerformanceCounter percentFreeSpacePerformanceCounter;
    private PerformanceCounter freeMegabytesPerformanceCounter;

    public LogicalDiskMonitor(string name)
        : base(name)
    {
    }

    /// <summary>
    /// Runs a new query on every access; each returned name can be passed to the constructor as an
    /// instance name.
    /// </summary>
    public static IList<string> DiskNames => new ManagementObjectQuery<string>("Win32_PerfFormattedData_PerfDisk_LogicalDisk", "Name").TryGet().Where(diskName => diskName != "_Total").ToList();

    /// <summary>
    /// This is a rate counter, so the first NextValue after creation has no earlier sample and
    /// returns 0.
    /// </summary>
    public float ReadBytesPerSecond
    {
        get
        {
            VerifyInitialized();
            return readBytesPerSecondPerformanceCounter.NextValue();
        }
    }

    public float WriteBytesPerSecond
    {
        get
        {
            VerifyInitialized();
            return writeBytesPerSecondPerformanceCounter.NextValue();
        }
    }

    public float PercentFreeSpace
    {
        get
        {
            VerifyInitialized();
            return percentFreeSpacePerformanceCounter.NextValue();
        }
    }

    public ulong FreeBytes
    {
        get
        {
            VerifyInitialized();
            // The float is truncated to whole megabytes before scaling: 2048.7 becomes 2048, and
            // 2048 times 1048576 gives 2147483648 bytes.
            return (ulong)freeMegabytesPerformanceCounter.NextValue() * MegabyteToBytes;
        }
    }

    public override void Initialize()
    {
        VerifyNotInitialized();

        readBytesPerSecondPerformanceCounter = CreatePerformanceCounter(logicalDiskText, "Disk Read Bytes/sec");
        writeBytesPerSecondPerformanceCounter = CreatePerformanceCounter(logicalDiskText, "Disk Write Bytes/sec");
        percentFreeSpacePerformanceCounter = CreatePerformanceCounter(logicalDiskText, "% Free Space");
        freeMegabytesPerformanceCounter = CreatePerformanceCounter(logicalDiskText, "Free Megabytes");

        IsInitialized = true;
    }
}
