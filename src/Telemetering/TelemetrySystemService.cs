/*
 * Gathers a one-time snapshot of the machine's hardware, operating system, displays and proxy
 * settings and returns it as a list of telemetry records. GetTelemetryAsync first fills one shared
 * property dictionary through the CPU, system and computer helpers. It then appends per-device
 * records from the WMI and screen helpers and a single proxy record. Each WMI helper catches its
 * own exceptions and reports them through Telemetry.Exception, so one failing query drops only its
 * own data instead of the whole snapshot. Proxy addresses are reduced to fixed markers or a
 * SHA-256 digest before being recorded.
 */
using CA.Core.Nvr;
using CA.Core.Telemetering.Extensions;
using CA.Core.Telemetering.Models;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Management;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CA.Core.Telemetering
{
    /// <summary>
    /// Logs system information at telemetry initiation.
    /// </summary>
    internal class TelemetrySystemService : ITelemetrySource
    {
        /// <summary>
        /// Supplies the flag written into the SystemSetup record; it is read on each
        /// GetTelemetryAsync call.
        /// </summary>
        private readonly INvrDetectionService nvrDetectionService;

        /// <summary>
        /// Initializes a new instance of the <see cref="TelemetrySystemService"/> class.
        /// </summary>
        public TelemetrySystemService(INvrDetectionService nvrDetectionService)
        {
            // The service must be non-null, because GetTelemetryAsync dereferences it without a
            // check and outside any try block.
            this.nvrDetectionService = nvrDetectionService;
        }

        /// <inheritdoc/>
        public bool SendTelemetryBeforeClosing => false;

        /// <inheritdoc/>
        public Task<IEnumerable<TelemetryRecord>> GetTelemetryAsync(CancellationToken ct)
        {
            // Shared by the three helpers below and the two direct additions. Every key is added
            // with Add, so each key must be written by exactly one step or an ArgumentException is
            // thrown.
            var properties = new Dictionary<TelemetryProperty, string>();

            // The helpers run in sequence on the same dictionary. If one throws midway, the keys
            // it already added stay, so the record can hold a partial set of CPU, OS or computer
            // fields.
            GetAndSetCpuProperties(properties);

            GetAndSetSystemProperties(properties);

            GetAndSetComputerProperties(properties);

            // Added unconditionally, so unlike the WMI fields this key is always present. The bool
            // is written as "True" or "False" through invariant formatting.
            properties.Add(TelemetryProperty.SystemIsTelvonexNvr, nvrDetectionService.IsTelvonexNvr.ToString(CultureInfo.InvariantCulture));

            // The machine identifier is prefixed with a fixed label and passed through
            // Telemetry.ComputeHash, so the raw identifier is not placed in the dictionary itself.
            properties.Add(TelemetryProperty.SystemId, Telemetry.ComputeHash("VendorMachineId " + OS.Identification.MachineIdentifier));

            // The SystemSetup record is always first in the returned list; the device records
            // follow in the order of the AddRange calls below.
            var records = new List<TelemetryRecord>
            {
                new() {
                    Label = "SystemSetup",
                    Category = TelemetryCategory.System,
                    Properties = properties
                }
            };

            // Each collector returns zero or more records. A query that failed and was logged
            // simply contributes an empty list here.
            records.AddRange(GetDiskPartitionTelemetryRecords());
            records.AddRange(GetMonitorTelemetryRecords());
            // GetResolutionTelemetry is an iterator, so its screen enumeration actually runs here
            // inside AddRange. It has no try block of its own, so an exception from it would
            // propagate out of GetTelemetryAsync.
            records.AddRange(GetResolutionTelemetry());
            records.AddRange(GetVideoControllerTelemetryRecords());
            records.AddRange(GetMemoryPartsTelemetryRecords());
            records.AddRange(GetProxyTelemetryRecords());

            // All collection has already run synchronously on the calling thread; the returned
            // task is already complete, so awaiting it adds no asynchrony.
            return Task.FromResult<IEnumerable<TelemetryRecord>>(records);
        }

        /// <summary>
        /// Reads the first Win32_ComputerSystem instance and adds the manufacturer, model and total
        /// physical memory when each is readable.
        /// </summary>
        private static void GetAndSetComputerProperties(IDictionary<TelemetryProperty, string> properties)
        {
            try
            {
                // First throws InvalidOperationException if the query yields no rows. The catch
                // below turns that into a logged exception and leaves the dictionary without
                // computer fields. A query-only searcher uses the default root\cimv2 namespace.
                var computerSystem = new ManagementObjectSearcher("select * from Win32_ComputerSystem").Get().Cast<ManagementObject>().First();

                if (computerSystem.TryGetString("Manufacturer", out string manufacturer))
                {
                    properties.Add(TelemetryProperty.ComputerManufacturer, manufacturer);
                }

                if (computerSystem.TryGetString("Model", out string model))
                {
                    properties.Add(TelemetryProperty.ComputerModel, model);
                }

                if (computerSystem.TryGetULong("TotalPhysicalMemory", out ulong totalPhysicalMemoryBytes))
                {
                    // Memory is converted with ConvertToMegabytes before formatting, so this value
                    // is in the unit that extension produces rather than raw bytes.
                    properties.Add(TelemetryProperty.ComputerTotalPhysicalMemory, totalPhysicalMemoryBytes.ConvertToMegabytes().ToString(CultureInfo.InvariantCulture));
                }
            }
            catch (Exception err)
            {
                // The exception is logged rather than rethrown, so a WMI failure here does not
                // stop the device sections that follow.
                Telemetry.Exception(TelemetryCategory.System, err);
            }
        }

        private static void GetAndSetSystemProperties(IDictionary<TelemetryProperty, string> properties)
        {
            try
            {
                // Uses the same pattern as the computer query: only the first
                // Win32_OperatingSystem row is read, and an empty result throws from First and is
                // caught below.
                var operatingSystem = new ManagementObjectSearcher("select * from Win32_OperatingSystem").Get().Cast<ManagementObject>().First();

                if (operatingSystem.TryGetString("Caption", out string caption))
                {
                    properties.Add(TelemetryProperty.SystemOsName, caption);
                }

                if (operatingSystem.TryGetString("Version", out string version))
                {
                    properties.Add(TelemetryProperty.SystemOsVersion, version);
                }

                if (operatingSystem.TryGetString("BuildNumber", out string buildNumber))
                {
                    properties.Add(TelemetryProperty.SystemOsBuild, buildNumber);
                }

                // Numeric fields are read with the typed helper matching the WMI property width; a
                // false return from a helper just omits the key.
                if (operatingSystem.TryGetUInt("MaxNumberOfProcesses", out uint maxProcessCount))
                {
                    properties.Add(TelemetryProperty.SystemOsMaxProcessCount, maxProcessCount.ToString(CultureInfo.InvariantCulture));
                }

                if (operatingSystem.TryGetULong("MaxProcessMemorySize", out ulong maxMemory))
                {
                    // Unlike the physical memory value, this number is recorded exactly as read,
                    // with no ConvertToMegabytes step.
                    properties.Add(TelemetryProperty.SystemOsMaxMemory, maxMemory.ToString(CultureInfo.InvariantCulture));
                }

                if (operatingSystem.TryGetString("OSArchitecture", out string architecture))
                {
                    properties.Add(TelemetryProperty.SystemOsArchitecture, architecture);
                }
            }
            catch (Exception err)
            {
                Telemetry.Exception(TelemetryCategory.System, err);
            }
        }

        private static void GetAndSetCpuProperties(IDictionary<TelemetryProperty, string> properties)
        {
            try
            {
                // Only the first Win32_Processor row is read, so on a multi-socket machine the
                // remaining processors are not reported.
                var processor = new ManagementObjectSearcher("select * from Win32_Processor").Get().Cast<ManagementObject>().First();

                if (processor.TryGetString("ProcessorId", out string id))
                {
                    // The processor identifier is passed through Telemetry.ComputeHash instead of
                    // being stored directly, matching the SystemId treatment.
                    properties.Add(TelemetryProperty.CpuId, Telemetry.ComputeHash(id));
                }

                if (processor.TryGetString("SocketDesignation", out string socket))
                {
                    properties.Add(TelemetryProperty.CpuSocket, socket);
                }

                if (processor.TryGetString("Name", out string name))
                {
                    properties.Add(TelemetryProperty.CpuName, name);
                }

                if (processor.TryGetString("Caption", out string description))
                {
                    properties.Add(TelemetryProperty.CpuDescription, description);
                }

                if (processor.TryGetUShort("AddressWidth", out ushort addressWidth))
                {
                    properties.Add(TelemetryProperty.CpuAddressWidth, addressWidth.ToString(CultureInfo.InvariantCulture));
                }

                if (processor.TryGetUShort("DataWidth", out ushort dataWidth))
                {
                    properties.Add(TelemetryProperty.CpuDataWidth, dataWidth.ToString(CultureInfo.InvariantCulture));
                }

                if (processor.TryGetUShort("Architecture", out ushort architecture))
                {
                    // Architecture and Family are WMI numeric codes and are recorded as numbers,
                    // not translated to names.
                    properties.Add(TelemetryProperty.CpuArchitecture, architecture.ToString(CultureInfo.InvariantCulture));
                }

                if (processor.TryGetUInt("MaxClockSpeed", out uint maxClockSpeed))
                {
                    properties.Add(TelemetryProperty.CpuMaxClockSpeed, maxClockSpeed.ToString(CultureInfo.InvariantCulture));
                }

                if (processor.TryGetUInt("ExtClock", out uint extClock))
                {
                    properties.Add(TelemetryProperty.CpuExtClock, extClock.ToString(CultureInfo.InvariantCulture));
                }

                if (processor.TryGetUInt("NumberOfCores", out uint numberOfCores))
                {
                    properties.Add(TelemetryProperty.CpuNumberOfCores, numberOfCores.ToString(CultureInfo.InvariantCulture));
                }

                if (processor.TryGetUInt("L2CacheSize", out uint l2CacheSize))
                {
                    properties.Add(TelemetryProperty.CpuL2Cache, l2CacheSize.ToString(CultureInfo.InvariantCulture));
                }

                if (processor.TryGetUInt("L3CacheSize", out uint l3CacheSize))
                {
                    properties.Add(TelemetryProperty.CpuL3Cache, l3CacheSize.ToString(CultureInfo.InvariantCulture));
                }

                if (processor.TryGetUInt("NumberOfLogicalProcessors", out uint numberOfLogicalProcessors))
                {
                    // NumberOfLogicalProcessors goes to CpuThreads, while ThreadCount below goes
                    // to CpuThreadCount, so the two keys come from different WMI properties.
                    properties.Add(TelemetryProperty.CpuThreads, numberOfLogicalProcessors.ToString(CultureInfo.InvariantCulture));
                }

                if (processor.TryGetUShort("Family", out ushort family))
                {
                    properties.Add(TelemetryProperty.CpuFamily, family.ToString(CultureInfo.InvariantCulture));
                }

                if (processor.TryGetUShort("CurrentVoltage", out ushort currentVoltage))
                {
                    properties.Add(TelemetryProperty.CpuCurrentVoltage, currentVoltage.ToString(CultureInfo.InvariantCulture));
                }

                if (processor.TryGetUInt("CurrentClockSpeed", out uint currentClockSpeed))
                {
                    properties.Add(TelemetryProperty.CpuCurrentClockSpeed, currentClockSpeed.ToString(CultureInfo.InvariantCulture));
                }

                if (processor.TryGetUInt("ThreadCount", out uint threadCount))
                {
                    properties.Add(TelemetryProperty.CpuThreadCount, threadCount.ToString(CultureInfo.InvariantCulture));
                }

                if (processor.TryGetUInt("NumberOfEnabledCore", out uint numberOfEnabledCore))
                {
                    properties.Add(TelemetryProperty.CpuNumberOfEnabledCore, numberOfEnabledCore.ToString(CultureInfo.InvariantCulture));
                }
            }
            catch (Exception err)
            {
                Telemetry.Exception(TelemetryCategory.System, err);
            }
        }

        /// <summary>
        /// Yields one MonitorScreen record per entry in Screen.AllScreens, taking pixel sizes from
        /// Windows Forms rather than WMI.
        /// </summary>
        private static IEnumerable<TelemetryRecord> GetResolutionTelemetry()
        {
            foreach (var screen in Screen.AllScreens)
            {
                // Built with a collection initializer, so all seven keys are always present.
                // WorkingArea excludes taskbars and docked bars, so it can be smaller than Bounds.
                // For example, a 1920x1080 screen with a 40-pixel taskbar at the bottom gives an
                // area of 1920x1080 and a working area of 1920x1040.
                var properties = new Dictionary<TelemetryProperty, string>
                {
                    { TelemetryProperty.MonitorScreenBitsPerPixel, screen.BitsPerPixel.ToString(CultureInfo.InvariantCulture) },
                    { TelemetryProperty.MontiorScreenDeviceName, screen.DeviceName },
                    { TelemetryProperty.MonitorScreenAreaWidth, screen.Bounds.Width.ToString(CultureInfo.InvariantCulture) },
                    { TelemetryProperty.MonitorScreenAreaHeight, screen.Bounds.Height.ToString(CultureInfo.InvariantCulture) },
                    { TelemetryProperty.MonitorScreenWorkingAreaWidth, screen.WorkingArea.Width.ToString(CultureInfo.InvariantCulture) },
                    { TelemetryProperty.MonitorScreenWorkingAreaHeight, screen.WorkingArea.Height.ToString(CultureInfo.InvariantCulture) },
                    { TelemetryProperty.MonitorScreenPrimary, screen.Primary.ToString(CultureInfo.InvariantCulture) }
                };

                // Because this is yield return, nothing runs until the caller enumerates, and
                // enumerating twice queries the screens twice.
                yield return new TelemetryRecord
                {
                    Label = "MonitorScreen",
                    Category = TelemetryCategory.System,
                    Properties = properties
                };
            }
        }

        /// <summary>
        /// Produces one MemoryModule record per Win32_PhysicalMemory row, so a machine with four
        /// modules yields four records.
        /// </summary>
        private static IEnumerable<TelemetryRecord> GetMemoryPartsTelemetryRecords()
        {
            // Declared outside the try, so records built before a failure are still returned.
            var result = new List<TelemetryRecord>();
            try
            {
                var memoryPartsSearcher = new ManagementObjectSearcher("select * from Win32_PhysicalMemory");
                // Each module row is processed independently, but a throw from any row ends the
                // loop, leaving the later modules unreported.
                foreach (var memoryObj in memoryPartsSearcher.Get().Cast<ManagementObject>())
                {
                    // A fresh dictionary per module keeps one module's keys from colliding with
                    // the next module's keys under Add.
                    var memoryItemProperties = new Dictionary<TelemetryProperty, string>();

                    if (memoryObj.TryGetString("Manufacturer", out string manufacturer))
                    {
                        memoryItemProperties.Add(TelemetryProperty.MemoryManufacturer, manufacturer);
                    }

                    if (memoryObj.TryGetString("BankLabel", out string bankLabel))
                    {
                        memoryItemProperties.Add(TelemetryProperty.MemoryBankLabel, bankLabel);
                    }

                    if (memoryObj.TryGetUInt("PositionInRow", out uint positionInRow))
                    {
                        memoryItemProperties.Add(TelemetryProperty.MemoryPositionInRow, positionInRow.ToString(CultureInfo.InvariantCulture));
                    }

                    if (memoryObj.TryGetUInt("Speed", out uint speedMhz))
                    {
                        memoryItemProperties.Add(TelemetryProperty.MemorySpeed, speedMhz.ToString(CultureInfo.InvariantCulture));
                    }

                    if (memoryObj.TryGetULong("Capacity", out ulong capacityBytes))
                    {
                        // Capacity goes through ConvertToMegabytes, the same conversion used for
                        // total physical memory.
                        memoryItemProperties.Add(TelemetryProperty.MemoryCapacity, capacityBytes.ConvertToMegabytes().ToString(CultureInfo.InvariantCulture));
                    }

                    // The record is added even if every property read failed, in which case it
                    // carries an empty dictionary.
                    result.Add(new TelemetryRecord
                    {
                        Label = "MemoryModule",
                        Category = TelemetryCategory.System,
                        Properties = memoryItemProperties
                    });
                }
            }
            catch (Exception err)
            {
                Telemetry.Exception(TelemetryCategory.System, err);
            }

            return result;
        }

        /// <summary>
        /// Emits one VideoController record per Win32_VideoController row, keeping records
        /// collected before any failure.
        /// </summary>
        private static IEnumerable<TelemetryRecord> GetVideoControllerTelemetryRecords()
        {
            var result = new List<TelemetryRecord>();
            try
            {
                var videoControllerSearcher = new ManagementObjectSearcher("select * from Win32_VideoController");
                foreach (var videoControllerObj in videoControllerSearcher.Get().Cast<ManagementObject>())
                {
                    var properties = new Dictionary<TelemetryProperty, string>();

                    if (videoControllerObj.TryGetString("Name", out string name))
                    {
                        properties.Add(TelemetryProperty.VideoControllerName, name);
                    }

                    if (videoControllerObj.TryGetString("DriverVersion", out string driverVersion))
                    {
                        properties.Add(TelemetryProperty.VideoControllerDriverVersion, driverVersion);
                    }

                    // AdapterRAM is read as a 32-bit unsigned value before conversion, so the
                    // source number is limited to the uint range of 4294967295 bytes.
                    if (videoControllerObj.TryGetUInt("AdapterRAM", out uint ramBytes))
                    {
                        properties.Add(TelemetryProperty.VideoControllerRam, ramBytes.ConvertToMegabytes().ToString(CultureInfo.InvariantCulture));
                    }

                    result.Add(new TelemetryRecord
                    {
                        Label = "VideoController",
                        Category = TelemetryCategory.System,
                        Properties = properties
                    });
                }
            }
            catch (Exception err)
            {
                Telemetry.Exception(TelemetryCategory.System, err);
            }

            return result;
        }

        /// <summary>
        /// Queries WmiMonitorID in the root\WMI namespace, which is separate from the default
        /// namespace the other searches use, and emits one Monitor record per row.
        /// </summary>
        private static IEnumerable<TelemetryRecord> GetMonitorTelemetryRecords()
        {
            var result = new List<TelemetryRecord>();
            try
            {
                // Uses the two-argument constructor to set the scope; the other searchers pass
                // only a query string.
                var monitorSearcher = new ManagementObjectSearcher(@"root\WMI", "SELECT * FROM WmiMonitorID");
                foreach (var monitorObj in monitorSearcher.Get().Cast<ManagementObject>())
                {
                    var properties = new Dictionary<TelemetryProperty, string>();

                    if (monitorObj.TryGetBoolean("Active", out bool active))
                    {
                        properties.Add(TelemetryProperty.MonitorActive, active.ToString(CultureInfo.InvariantCulture));
                    }

                    if (monitorObj.TryGetString("InstanceName", out string instanceName))
                    {
                        properties.Add(TelemetryProperty.MonitorInstanceName, instanceName);
                    }

                    // These WMI properties are arrays of numeric character codes, so they go
                    // through TryGetUShortArrayAsString to become text.
                    if (monitorObj.TryGetUShortArrayAsString("ManufacturerName", out string manufacturerName))
                    {
                        properties.Add(TelemetryProperty.MonitorManufacturerName, manufacturerName);
                    }

                    if (monitorObj.TryGetUShortArrayAsString("ProductCodeID", out string productCodeId))
                    {
                        properties.Add(TelemetryProperty.MonitorProductCodeId, productCodeId);
                    }

                    if (monitorObj.TryGetUShortArrayAsString("SerialNumberID", out string serialNumberId))
                    {
                        properties.Add(TelemetryProperty.MonitorSerialNumber, serialNumberId);
                    }

                    // Week and year are kept as separate numeric fields, and each is added only if
                    // its own read succeeds.
                    if (monitorObj.TryGetByte("WeekOfManufacture", out byte weekOfManufacture))
                    {
                        properties.Add(TelemetryProperty.MonitorWeekOfManufacture, weekOfManufacture.ToString(CultureInfo.InvariantCulture));
                    }

                    if (monitorObj.TryGetUShort("YearOfManufacture", out ushort yearOfManufacture))
                    {
                        properties.Add(TelemetryProperty.MonitorYearOfManufacture, yearOfManufacture.ToString(CultureInfo.InvariantCulture));
                    }

                    if (monitorObj.TryGetUShortArrayAsString("UserFriendlyName", out string userFriendlyName))
                    {
                        properties.Add(TelemetryProperty.MonitorUserFriendlyName, userFriendlyName);
                    }

                    result.Add(new TelemetryRecord
                    {
                        Label = "Monitor",
                        Category = TelemetryCategory.System,
                        Properties = properties
                    });
                }
            }
            catch (Exception err)
            {
                Telemetry.Exception(TelemetryCategory.System, err);
            }

            return result;
        }

        /// <summary>
        /// Walks the drive to partition to logical disk associations and emits one SystemDisk
        /// record per logical disk, repeating the drive and partition fields in each.
        /// </summary>
        private static IEnumerable<TelemetryRecord> GetDiskPartitionTelemetryRecords()
        {
            var result = new List<TelemetryRecord>();
            try
            {
                var diskDriveSearcher = new ManagementObjectSearcher("select * from Win32_DiskDrive");
                foreach (var diskDriveObj in diskDriveSearcher.Get().Cast<ManagementObject>())
                {
                    // GetRelated follows WMI associations. A drive with no partitions, or a
                    // partition with no logical disk, produces no record at all.
                    foreach (var partitionObj in diskDriveObj.GetRelated("Win32_DiskPartition").Cast<ManagementObject>())
                    {
                        foreach (var logicalObj in partitionObj.GetRelated("Win32_LogicalDisk").Cast<ManagementObject>())
                        {
                            // For example, one drive with two partitions holding C: and D: yields
                            // two records that share DiskDeviceId, DiskModel, DiskSize and
                            // DiskStatus but differ in their partition and logical fields.
                            var properties = new Dictionary<TelemetryProperty, string>();

                            #region Disk
                            // Drive properties are re-read for every logical disk because each
                            // record gets its own dictionary.
                            if (diskDriveObj.TryGetString("DeviceId", out string deviceId))
                            {
                                properties.Add(TelemetryProperty.DiskDeviceId, deviceId);
                            }

                            if (diskDriveObj.TryGetString("Model", out string model))
                            {
                                properties.Add(TelemetryProperty.DiskModel, model);
                            }

                            if (diskDriveObj.TryGetULong("Size", out ulong size))
                            {
                                properties.Add(TelemetryProperty.DiskSize, size.ConvertToMegabytes().ToString(CultureInfo.InvariantCulture));
                            }

                            if (diskDriveObj.TryGetString("Status", out string status))
                            {
                                properties.Add(TelemetryProperty.DiskStatus, status);
                            }
                            #endregion

                            #region Partition
                            if (partitionObj.TryGetString("Name", out string name))
                            {
                                properties.Add(TelemetryProperty.PartitionName, name);
                            }

                            if (partitionObj.TryGetString("Type", out string type))
                            {
                                properties.Add(TelemetryProperty.PartitionType, type);
                            }

                            if (partitionObj.TryGetBoolean("BootPartition", out bool bootPartition))
                            {
                                properties.Add(TelemetryProperty.PartitionBoot, bootPartition.ToString(CultureInfo.InvariantCulture));
                            }
                            #endregion

                            #region Logical
                            if (logicalObj.TryGetString("Name", out string logicalName))
                            {
                                properties.Add(TelemetryProperty.LogicalDiskName, logicalName);
                            }

                            if (logicalObj.TryGetString("FileSystem", out string fileSystem))
                            {
                                properties.Add(TelemetryProperty.LogicalFileSystem, fileSystem);
                            }

                            // DriveType is a numeric WMI code and is recorded as a number.
                            if (logicalObj.TryGetUInt("DriveType", out uint driveType))
                            {
                                properties.Add(TelemetryProperty.LogicalDriveType, driveType.ToString(CultureInfo.InvariantCulture));
                            }

                            if (logicalObj.TryGetBoolean("Compressed", out bool compressed))
                            {
                                properties.Add(TelemetryProperty.LogicalCompressed, compressed.ToString(CultureInfo.InvariantCulture));
                            }

                            if (logicalObj.TryGetULong("Size", out ulong logicalSize))
                            {
                                properties.Add(TelemetryProperty.LogicalSize, logicalSize.ConvertToMegabytes().ToString(CultureInfo.InvariantCulture));
                            }

                            if (logicalObj.TryGetULong("FreeSpace", out ulong logicalFreeSpace))
                            {
                                properties.Add(TelemetryProperty.LogicalFreeSpace, logicalFreeSpace.ConvertToMegabytes().ToString(CultureInfo.InvariantCulture));
                            }
                            #endregion

                            // Added inside the innermost loop. An exception part way through
                            // leaves the earlier records in result, which is returned after the
                            // catch.
                            result.Add(new TelemetryRecord
                            {
                                Label = "SystemDisk",
                                Category = TelemetryCategory.System,
                                Properties = properties
                            });
                        }
                    }
                }
            }
            catch (Exception err)
            {
                Telemetry.Exception(TelemetryCategory.System, err);
            }

            return result;
        }

        /// <summary>
        /// Gets a telemetry record that describes the state of proxy-related settings.
        /// </summary>
        /// <returns>The generated records.</returns>
        private static IEnumerable<TelemetryRecord> GetProxyTelemetryRecords()
        {
            // Returns exactly one ProxyConfiguration record with four keys. There is no try block
            // here, so a failure in a proxy lookup propagates to the caller.
            var records = new List<TelemetryRecord>();

            var properties = new Dictionary<TelemetryProperty, string>();

            // There are two fixed probe addresses, one per scheme, because proxy rules can differ
            // for http and https.
            var testHttpUri = new Uri("http://www.vendor.example");
            var testHttpsUri = new Uri("https://www.vendor.example");
            // DefaultWebProxy reflects the proxy the application's own WebRequest calls would use,
            // while GetSystemWebProxy reads the Windows user settings. Recording both shows when
            // they differ.
            properties.Add(TelemetryProperty.ProxyAcsHttpSetting, GetProxyAddressForUri(testHttpUri, WebRequest.DefaultWebProxy));
            properties.Add(TelemetryProperty.ProxyWindowsHttpSetting, GetProxyAddressForUri(testHttpUri, WebRequest.GetSystemWebProxy()));
            properties.Add(TelemetryProperty.ProxyAcsHttpsSetting, GetProxyAddressForUri(testHttpsUri, WebRequest.DefaultWebProxy));
            properties.Add(TelemetryProperty.ProxyWindowsHttpsSetting, GetProxyAddressForUri(testHttpsUri, WebRequest.GetSystemWebProxy()));

            records.Add(new TelemetryRecord
            {
                Label = "ProxyConfiguration",
                Category = TelemetryCategory.System,
                Properties = properties,
            });

            return records;
        }

        /// <summary>
        /// Maps a proxy result to one of three forms. It returns "&lt;DIRECT&gt;" when the probe
        /// address bypasses the proxy and "&lt;VENDOR&gt;" when the proxy host ends with the same
        /// domain suffix as the probes. Otherwise it returns a hash of the full proxy URI.
        /// </summary>
        private static string GetProxyAddressForUri(Uri testAddress, IWebProxy proxy)
        {
            // This check runs first, so a bypassed address never reaches GetProxy.
            if (proxy.IsBypassed(testAddress))
            {
                return "<DIRECT>";
            }

            // GetProxy returns the proxy URI to use for the probe. Its AbsoluteUri, not just the
            // host, is what gets hashed, so the scheme and port affect the digest.
            var proxyAddress = proxy.GetProxy(testAddress);
            // The suffix comparison is ordinal and therefore case-sensitive.
            return proxyAddress.Host.EndsWith("vendor.example", StringComparison.Ordinal) ? "<VENDOR>" : HashAddress(proxyAddress.AbsoluteUri);
        }

        /// <summary>
        /// Computes SHA-256 over the UTF-8 bytes and Base64-encodes the result, so the 32-byte
        /// digest always becomes a 44-character string ending in one '=' pad.
        /// </summary>
        private static string HashAddress(string input)
        {
            using HashAlgorithm algorithm = SHA256.Create();
            var hash = algorithm.ComputeHash(Encoding.UTF8.GetBytes(input));
            // The same input always gives the same output, so equal proxy addresses can be matched
            // across records without the address itself being stored.
            return Convert.ToBase64String(hash);
        }
    }
}
