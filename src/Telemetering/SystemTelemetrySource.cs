/*
 * Collects a snapshot of the machine's processor, operating system, computer model, disks,
 * monitors, video controllers, memory modules and proxy settings, and returns it as a list of
 * telemetry records. GetTelemetryAsync fills one shared property set through the CPU, OS and
 * computer helpers plus three inline lookups, and wraps that set as the first record. It then
 * appends the records built by the remaining helpers in a fixed order. Most values come from WMI
 * queries, and each WMI helper catches and reports its own exceptions, so a failing query loses
 * only that helper's data. Machine-identifying values are wrapped as sensitive, and most proxy
 * addresses are sent only as a hash.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CA.Core.ApplicationSettings;
using CA.Core.Telemetering.Extensions;
using CA.Core.Telemetering.Models;
using CA.Core.Telemetering.Private;
using CA.Core.Nvr;

namespace CA.Core.Telemetering
{
   /// <summary>
   /// Gets a telemetry message about the system.
   /// </summary>
   internal class SystemTelemetrySource : ITelemetrySource
   {
      #region Private Fields

      /// <summary>
      /// Read only inside GetSystemIdentificationRecords, which copies its user, trial and
      /// hardware-hash counters into the SystemIdentification record.
      /// </summary>
      private readonly IExtendedTelemetryContext telemetryContext;
      /// <summary>
      /// Read once per call to report whether the host is detected as an NVR; a failure there is
      /// logged and only that property is dropped.
      /// </summary>
      private readonly INvrDetectionService nvrDetectionService;
      /// <summary>
      /// Used only to find the drive holding the application assembly, so each disk record can be
      /// flagged as the installation drive or not.
      /// </summary>
      private readonly ILocations locations;

      #endregion

      #region Constructors

      /// <summary>
      /// Initializes a new instance of the <see cref="SystemTelemetrySource"/> class.
      /// </summary>
      /// <param name="telemetryContext"> The telemetry context. </param>
      /// <param name="nvrDetectionService"> The nvr detection service. </param>
      /// <param name="locations"> The locations. </param>
      public SystemTelemetrySource(IExtendedTelemetryContext telemetryContext, INvrDetectionService nvrDetectionService, ILocations locations)
      {
         // The dependencies are stored as given, and none is touched until GetTelemetryAsync runs.
         this.telemetryContext = telemetryContext;
         this.nvrDetectionService = nvrDetectionService;
         this.locations = locations;
      }

      #endregion

      #region Public Properties and Indexers

      /// <summary>
      /// This source always reports false here.
      /// </summary>
      public bool SendTelemetryBeforeClosing { get => false; }

      #endregion

      #region Public methods and Private methods

      /// <summary>
      /// All work runs synchronously on the caller's thread, and the finished list is handed back
      /// through Task.FromResult, so the returned task is already complete.
      /// </summary>
      public Task<IEnumerable<TelemetryRecord>> GetTelemetryAsync(CancellationToken ct)
      {
         // This single property set is filled in place by the three helpers below and the inline
         // lookups, and it becomes the Properties of the SystemSetup record.
         var props = new TelemetryProperties();
         // Properties are added in call order: CPU, then OS, then computer. A helper that throws
         // midway keeps whatever it added before the failure.
         GetAndSetCpuProperties(props);
         GetAndSetSystemProperties(props);
         GetAndSetComputerProperties(props);

         // Each inline lookup has its own try, so one failing value is logged and skipped without
         // losing the others or the record itself.
         try { props.Add(TelemetryProperty.SystemIsPartOfDomain, OS.SystemInformation.IsPartOfDomain.ToString(CultureInfo.InvariantCulture)); }
         catch (Exception ex) { Telemetry.Exception(TelemetryCategory.System, ex); }
         try { props.Add(TelemetryProperty.SystemIsTelvonexNvr, nvrDetectionService.IsTelvonexNvr.ToString(CultureInfo.InvariantCulture)); }
         catch (Exception ex) { Telemetry.Exception(TelemetryCategory.System, ex); }
         // The machine identifier gets a fixed text prefix and is wrapped as a sensitive value,
         // like the processor id in GetAndSetCpuProperties.
         try { props.Add(TelemetryProperty.SystemId, SensitiveTelemetryPropertyValue.Create("VendorMachineId " + OS.Identification.MachineIdentifier)); }
         catch (Exception ex) { Telemetry.Exception(TelemetryCategory.System, ex); }

         // SystemSetup is always the first record, even when every lookup above failed and its
         // property set is empty.
         var setup = new List<TelemetryRecord>
                         {
                            new TelemetryRecord { Label = "SystemSetup", Category = TelemetryCategory.System, Properties = props }
                         };

         // AddRange enumerates each helper's result immediately, which also runs the deferred
         // iterator in GetSystemIdentificationRecords at this point.
         setup.AddRange(GetSystemIdentificationRecords());
         setup.AddRange(GetDiskPartitionTelemetryRecords());
         setup.AddRange(GetMonitorTelemetryRecords());
         setup.AddRange(GetVideoControllerTelemetryRecords());
         setup.AddRange(GetMemoryPartsTelemetryRecords());
         // Unlike the WMI helpers, the proxy helper has no try/catch of its own.
         setup.AddRange(GetProxyTelemetryRecords());

         return Task.FromResult<IEnumerable<TelemetryRecord>>(setup);
      }

      /// <summary>
      /// Reads the first Win32_ComputerSystem instance and adds manufacturer, model and total
      /// physical memory; each property is added only when its TryGet helper returns true.
      /// </summary>
      private static void GetAndSetComputerProperties(TelemetryProperties properties)
      {
         try
         {
            var mos = new ManagementObjectSearcher("select * from Win32_ComputerSystem");
            // First throws on an empty result set; the catch below logs that and the method adds
            // nothing.
            var mo = mos.Get().Cast<ManagementObject>().First();

            if (mo.TryGetString("Manufacturer", out string manufacturer))
            {
               properties.Add(TelemetryProperty.ComputerManufacturer, manufacturer);
            }

            if (mo.TryGetString("Model", out string model))
            {
               properties.Add(TelemetryProperty.ComputerModel, model);
            }

            if (mo.TryGetULong("TotalPhysicalMemory", out ulong totalPhysicalMemory))
            {
               // Total physical memory goes through ConvertToMegabytes before formatting, unlike
               // the OS memory limit in GetAndSetSystemProperties.
               properties.Add(TelemetryProperty.ComputerTotalPhysicalMemory, totalPhysicalMemory.ConvertToMegabytes().ToString(CultureInfo.InvariantCulture));
            }
         }
         catch (Exception ex)
         {
            Telemetry.Exception(TelemetryCategory.System, ex);
         }
      }

      /// <summary>
      /// Reads the first Win32_OperatingSystem instance and adds name, version, build, process
      /// limit, memory limit and architecture to the shared property set.
      /// </summary>
      private static void GetAndSetSystemProperties(TelemetryProperties properties)
      {
         try
         {
            var mos = new ManagementObjectSearcher("select * from Win32_OperatingSystem");
            var mo = mos.Get().Cast<ManagementObject>().First();

            if (mo.TryGetString("Caption", out string name))
            {
               properties.Add(TelemetryProperty.SystemOsName, name);
            }

            if (mo.TryGetString("Version", out string version))
            {
               properties.Add(TelemetryProperty.SystemOsVersion, version);
            }

            if (mo.TryGetString("BuildNumber", out string build))
            {
               properties.Add(TelemetryProperty.SystemOsBuild, build);
            }

            if (mo.TryGetUInt("MaxNumberOfProcesses", out uint maxNumberOfProcesses))
            {
               properties.Add(TelemetryProperty.SystemOsMaxProcessCount, maxNumberOfProcesses.ToString(CultureInfo.InvariantCulture));
            }

            if (mo.TryGetULong("MaxProcessMemorySize", out ulong maxProcessMemorySize))
            {
               // MaxProcessMemorySize is formatted as read, with no megabyte conversion.
               properties.Add(TelemetryProperty.SystemOsMaxMemory, maxProcessMemorySize.ToString(CultureInfo.InvariantCulture));
            }

            if (mo.TryGetString("OSArchitecture", out string systemOsArchitecture))
            {
               properties.Add(TelemetryProperty.SystemOsArchitecture, systemOsArchitecture);
            }
         }
         catch (Exception ex)
         {
            Telemetry.Exception(TelemetryCategory.System, ex);
         }
      }

      /// <summary>
      /// Reads only the first Win32_Processor instance, so on a machine with several processor
      /// entries the others are not reported.
      /// </summary>
      private static void GetAndSetCpuProperties(TelemetryProperties properties)
      {
         try
         {
            const string query = "select * from Win32_Processor";
            var mos = new ManagementObjectSearcher(query);
            var mo = mos.Get().Cast<ManagementObject>().First();

            if (mo.TryGetString("ProcessorId", out string processorId))
            {
               // The processor id is the only CPU value wrapped as sensitive; all the others are
               // plain strings.
               properties.Add(TelemetryProperty.CpuId, SensitiveTelemetryPropertyValue.Create(processorId));
            }

            if (mo.TryGetString("SocketDesignation", out string cpuSocket))
            {
               properties.Add(TelemetryProperty.CpuSocket, cpuSocket);
            }

            if (mo.TryGetString("Name", out string name))
            {
               properties.Add(TelemetryProperty.CpuName, name);
            }

            if (mo.TryGetString("Caption", out string cpuDescription))
            {
               properties.Add(TelemetryProperty.CpuDescription, cpuDescription);
            }

            if (mo.TryGetUShort("AddressWidth", out ushort addressWidth))
            {
               properties.Add(TelemetryProperty.CpuAddressWidth, addressWidth.ToString(CultureInfo.InvariantCulture));
            }

            if (mo.TryGetUShort("DataWidth", out ushort dataWidth))
            {
               properties.Add(TelemetryProperty.CpuDataWidth, dataWidth.ToString(CultureInfo.InvariantCulture));
            }

            if (mo.TryGetUShort("Architecture", out ushort architecture))
            {
               // Architecture and Family are sent as the raw numeric codes WMI returns, with no
               // translation to names.
               properties.Add(TelemetryProperty.CpuArchitecture, architecture.ToString(CultureInfo.InvariantCulture));
            }

            if (mo.TryGetUInt("MaxClockSpeed", out uint maxClockSpeed))
            {
               properties.Add(TelemetryProperty.CpuMaxClockSpeed, maxClockSpeed.ToString(CultureInfo.InvariantCulture));
            }

            if (mo.TryGetUInt("ExtClock", out uint extClock))
            {
               properties.Add(TelemetryProperty.CpuExtClock, extClock.ToString(CultureInfo.InvariantCulture));
            }

            if (mo.TryGetUInt("NumberOfCores", out uint numberOfCores))
            {
               properties.Add(TelemetryProperty.CpuNumberOfCores, numberOfCores.ToString(CultureInfo.InvariantCulture));
            }

            if (mo.TryGetUInt("L2CacheSize", out uint l2Cache))
            {
               properties.Add(TelemetryProperty.CpuL2Cache, l2Cache.ToString(CultureInfo.InvariantCulture));
            }

            if (mo.TryGetUInt("L3CacheSize", out uint l3Cache))
            {
               properties.Add(TelemetryProperty.CpuL3Cache, l3Cache.ToString(CultureInfo.InvariantCulture));
            }

            if (mo.TryGetUInt("NumberOfLogicalProcessors", out uint threads))
            {
               properties.Add(TelemetryProperty.CpuThreads, threads.ToString(CultureInfo.InvariantCulture));
            }

            if (mo.TryGetUShort("Family", out ushort family))
            {
               properties.Add(TelemetryProperty.CpuFamily, family.ToString(CultureInfo.InvariantCulture));
            }

            if (mo.TryGetUShort("CurrentVoltage", out ushort currentVoltage))
            {
               properties.Add(TelemetryProperty.CpuCurrentVoltage, currentVoltage.ToString(CultureInfo.InvariantCulture));
            }

            if (mo.TryGetUInt("CurrentClockSpeed", out uint currentClockSpeed))
            {
               properties.Add(TelemetryProperty.CpuCurrentClockSpeed, currentClockSpeed.ToString(CultureInfo.InvariantCulture));
            }

            if (mo.TryGetUInt("ThreadCount", out uint threadCount))
            {
               properties.Add(TelemetryProperty.CpuThreadCount, threadCount.ToString(CultureInfo.InvariantCulture));
            }

            if (mo.TryGetUInt("NumberOfEnabledCore", out uint numberOfEnabledCore))
            {
               properties.Add(TelemetryProperty.CpuNumberOfEnabledCore, numberOfEnabledCore.ToString(CultureInfo.InvariantCulture));
            }
         }
         catch (Exception ex)
         {
            Telemetry.Exception(TelemetryCategory.System, ex);
         }
      }

      /// <summary>
      /// Builds one MemoryModule record per Win32_PhysicalMemory instance, and adds a record even
      /// when none of its properties could be read.
      /// </summary>
      private static IEnumerable<TelemetryRecord> GetMemoryPartsTelemetryRecords()
      {
         var results = new List<TelemetryRecord>();
         try
         {
            var mos = new ManagementObjectSearcher("select * from Win32_PhysicalMemory");
            var mocol = mos.Get().Cast<ManagementObject>();
            // If enumeration throws partway, the records already added stay in results and are
            // returned after the exception is logged.
            foreach (var mo in mocol)
            {
               var props = new TelemetryProperties();

               if (mo.TryGetString("Manufacturer", out string manufacturer))
               {
                  props.Add(TelemetryProperty.MemoryManufacturer, manufacturer);
               }

               if (mo.TryGetString("BankLabel", out string bankLabel))
               {
                  props.Add(TelemetryProperty.MemoryBankLabel, bankLabel);
               }

               if (mo.TryGetUInt("PositionInRow", out uint positionInRow))
               {
                  props.Add(TelemetryProperty.MemoryPositionInRow, positionInRow.ToString(CultureInfo.InvariantCulture));
               }

               if (mo.TryGetUInt("Speed", out uint speed))
               {
                  props.Add(TelemetryProperty.MemorySpeed, speed.ToString(CultureInfo.InvariantCulture));
               }

               if (mo.TryGetULong("Capacity", out ulong memoryCapacity))
               {
                  props.Add(TelemetryProperty.MemoryCapacity, memoryCapacity.ConvertToMegabytes().ToString(CultureInfo.InvariantCulture));
               }

               results.Add(new TelemetryRecord { Label = "MemoryModule", Category = TelemetryCategory.System, Properties = props });
            }
         }
         catch (Exception ex)
         {
            Telemetry.Exception(TelemetryCategory.System, ex);
         }

         return results;
      }

      /// <summary>
      /// Builds one VideoController record per Win32_VideoController instance, with name, driver
      /// version and adapter memory.
      /// </summary>
      private static IEnumerable<TelemetryRecord> GetVideoControllerTelemetryRecords()
      {
         var results = new List<TelemetryRecord>();
         try
         {
            const string query = "select * from Win32_VideoController";
            var mos = new ManagementObjectSearcher(query);
            var mocol = mos.Get().Cast<ManagementObject>();
            foreach (var mo in mocol)
            {
               var props = new TelemetryProperties();

               if (mo.TryGetString("Name", out string name))
               {
                  props.Add(TelemetryProperty.VideoControllerName, name);
               }

               if (mo.TryGetString("DriverVersion", out string driverVersion))
               {
                  props.Add(TelemetryProperty.VideoControllerDriverVersion, driverVersion);
               }

               // AdapterRAM is read as a 32-bit unsigned value before conversion to megabytes.
               if (mo.TryGetUInt("AdapterRAM", out uint adapterRam))
               {
                  props.Add(TelemetryProperty.VideoControllerRam, adapterRam.ConvertToMegabytes().ToString(CultureInfo.InvariantCulture));
               }

               results.Add(new TelemetryRecord { Label = "VideoController", Category = TelemetryCategory.System, Properties = props });
            }
         }
         catch (Exception ex)
         {
            Telemetry.Exception(TelemetryCategory.System, ex);
         }

         return results;

      }

      /// <summary>
      /// Builds one Monitor record per WmiMonitorID instance; an empty result simply returns an
      /// empty list.
      /// </summary>
      private static IEnumerable<TelemetryRecord> GetMonitorTelemetryRecords()
      {
         var results = new List<TelemetryRecord>();
         try
         {
            const string query = "SELECT * FROM WmiMonitorID";
            // WmiMonitorID lives in the root\WMI namespace, so the scope is passed explicitly; the
            // other queries use the searcher's default namespace.
            const string scope = @"root\WMI";

            var mos = new ManagementObjectSearcher(scope, query);
            var coll = mos.Get().Cast<ManagementObject>();
            foreach (var mo in coll)
            {
               var props = new TelemetryProperties();

               if (mo.TryGetBoolean("Active", out bool monitorActive))
               {
                  props.Add(TelemetryProperty.MonitorActive, monitorActive.ToString(CultureInfo.InvariantCulture));
               }

               if (mo.TryGetString("InstanceName", out string instanceName))
               {
                  props.Add(TelemetryProperty.MonitorInstanceName, instanceName);
               }

               // The name and id fields are read through the helper that turns a ushort array into
               // a string.
               if (mo.TryGetUShortArrayAsString("ManufacturerName", out string manufacturerName))
               {
                  props.Add(TelemetryProperty.MonitorManufacturerName, manufacturerName);
               }

               if (mo.TryGetUShortArrayAsString("ProductCodeID", out string productCodeId))
               {
                  props.Add(TelemetryProperty.MonitorProductCodeId, productCodeId);
               }

               // The serial number is added as a plain value; it is not wrapped as sensitive.
               if (mo.TryGetUShortArrayAsString("SerialNumberID", out string serialNumber))
               {
                  props.Add(TelemetryProperty.MonitorSerialNumber, serialNumber);
               }

               if (mo.TryGetByte("WeekOfManufacture", out byte weekOfManufacture))
               {
                  props.Add(TelemetryProperty.MonitorWeekOfManufacture, weekOfManufacture.ToString(CultureInfo.InvariantCulture));
               }

               if (mo.TryGetUShort("YearOfManufacture", out ushort yearOfManufacture))
               {
                  props.Add(TelemetryProperty.MonitorYearOfManufacture, yearOfManufacture.ToString(CultureInfo.InvariantCulture));
               }

               if (mo.TryGetUShortArrayAsString("UserFriendlyName", out string friendlyName))
               {
                  props.Add(TelemetryProperty.MonitorUserFriendlyName, friendlyName);
               }

               results.Add(new TelemetryRecord { Label = "Monitor", Category = TelemetryCategory.System, Properties = props });
            }
         }
         catch (Exception e)
         {
            Telemetry.Exception(TelemetryCategory.System, e);
         }

         return results;
      }

      /// <summary>
      /// Builds one SystemDisk record for each physical disk, partition and logical disk
      /// combination reached through WMI associations. A partition with no logical disk yields no
      /// record, and a disk's own properties repeat in every record under it.
      /// </summary>
      private IEnumerable<TelemetryRecord> GetDiskPartitionTelemetryRecords()
      {
         var results = new List<TelemetryRecord>();
         try
         {
            // Stays null when the lookup below fails or returns nothing; in that case the OS-drive
            // flag is left out of every record.
            string operatingSystemDrive = null;

            // This nested try lets a failed system-drive lookup be logged without abandoning the
            // disk listing. Exceptions the filter rejects fall to the outer catch, which returns
            // the still-empty list.
            try
            {
               const string systemDriveQuery = "select SystemDrive from Win32_OperatingSystem";
               var mos = new ManagementObjectSearcher(systemDriveQuery);
               var mo = mos.Get().Cast<ManagementObject>().FirstOrDefault();
               if (mo != null && mo.TryGetString("SystemDrive", out var drive))
               {
                  operatingSystemDrive = drive;
               }
            }
            catch (Exception e) when (e.IsNotFatal())
            {
               Telemetry.Exception(TelemetryCategory.System, e);
            }

            // Reduces the assembly directory to a bare drive name in the form WMI uses for logical
            // disks. For example, D:\Apps\Tool gives a root of D:\ and then D:.
            var telvonexDrive = Path.GetPathRoot(locations.ApplicationAssemblyDirectory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

            const string query = "select * from Win32_DiskDrive";
            var diskDriveSearcher = new ManagementObjectSearcher(query);
            // Each physical disk is walked to its partitions with GetRelated, and each partition
            // to its logical disks.
            var mocol = diskDriveSearcher.Get().Cast<ManagementObject>();
            foreach (var mo in mocol)
            {
               foreach (var partitionMo in mo.GetRelated("Win32_DiskPartition").Cast<ManagementObject>())
               {
                  foreach (var logicalMo in partitionMo.GetRelated("Win32_LogicalDisk").Cast<ManagementObject>())
                  {
                     var props = new TelemetryProperties();

                     // Physical Disk
                     if (mo.TryGetString("DeviceId", out string diskId))
                     {
                        props.Add(TelemetryProperty.DiskDeviceId, diskId);
                     }

                     if (mo.TryGetString("Model", out string diskModel))
                     {
                        props.Add(TelemetryProperty.DiskModel, diskModel);
                     }

                     if (mo.TryGetULong("Size", out ulong diskSize))
                     {
                        props.Add(TelemetryProperty.DiskSize, diskSize.ConvertToMegabytes().ToString(CultureInfo.InvariantCulture));
                     }

                     if (mo.TryGetString("Status", out string diskStatus))
                     {
                        props.Add(TelemetryProperty.DiskStatus, diskStatus);
                     }

                     // Partition
                     if (partitionMo.TryGetString("Name", out string diskPartitionName))
                     {
                        props.Add(TelemetryProperty.PartitionName, diskPartitionName);
                     }

                     if (partitionMo.TryGetString("Type", out string diskPartitionType))
                     {
                        props.Add(TelemetryProperty.PartitionType, diskPartitionType);
                     }

                     if (partitionMo.TryGetBoolean("BootPartition", out bool diskPartitionBoot))
                     {
                        props.Add(TelemetryProperty.PartitionBoot, diskPartitionBoot.ToString(CultureInfo.InvariantCulture));
                     }

                     // Logicial
                     if (logicalMo.TryGetString("Name", out string name))
                     {
                        props.Add(TelemetryProperty.LogicalDiskName, name);
                        // The comparison ignores case, so a logical disk named d: matches an
                        // install drive of D: and the flag becomes True; every other logical disk
                        // gets False.
                        props.Add(TelemetryProperty.LogicalDiskIsInstallationDrive, name.Equals(telvonexDrive, StringComparison.InvariantCultureIgnoreCase).ToString());
                        if (!string.IsNullOrEmpty(operatingSystemDrive))
                        {
                           // SystemDrive from Win32_OperatingSystem uses the same
                           // drive-letter-and-colon form, so a direct case-insensitive comparison
                           // with the logical disk name is enough.
                           props.Add(TelemetryProperty.LogicalDiskIsOsDrive, name.Equals(operatingSystemDrive, StringComparison.InvariantCultureIgnoreCase).ToString());
                        }
                     }

                     if (logicalMo.TryGetString("FileSystem", out string logicalFileSystem))
                     {
                        props.Add(TelemetryProperty.LogicalFileSystem, logicalFileSystem);
                     }

                     if (logicalMo.TryGetUInt("DriveType", out uint driveType))
                     {
                        // DriveType is sent as the numeric WMI code.
                        props.Add(TelemetryProperty.LogicalDriveType, driveType.ToString(CultureInfo.InvariantCulture));
                     }

                     if (logicalMo.TryGetBoolean("Compressed", out bool logicalCompressed))
                     {
                        props.Add(TelemetryProperty.LogicalCompressed, logicalCompressed.ToString(CultureInfo.InvariantCulture));
                     }

                     if (logicalMo.TryGetULong("Size", out ulong logicalSize))
                     {
                        props.Add(TelemetryProperty.LogicalSize, logicalSize.ConvertToMegabytes().ToString(CultureInfo.InvariantCulture));
                     }

                     if (logicalMo.TryGetULong("FreeSpace", out ulong logicalFreeSpace))
                     {
                        props.Add(TelemetryProperty.LogicalFreeSpace, logicalFreeSpace.ConvertToMegabytes().ToString(CultureInfo.InvariantCulture));
                     }

                     results.Add(
                        new TelemetryRecord { Label = "SystemDisk", Category = TelemetryCategory.System, Properties = props });
                  }
               }

            }
         }
         catch (Exception e)
         {
            Telemetry.Exception(TelemetryCategory.System, e);
         }

         return results;
      }

      /// <summary>
      /// Returns a single ProxyConfiguration record describing which proxy the system default
      /// settings choose for a plain HTTP address and for an HTTPS address.
      /// </summary>
      private static IEnumerable<TelemetryRecord> GetProxyTelemetryRecords()
      {
         var setup = new List<TelemetryRecord>();

         // The HTTP client will use the default proxy setting, which is to use the IE proxy.
         var properties = new TelemetryProperties();
         // The two test addresses differ only in scheme, so any difference between the two
         // properties comes from per-scheme proxy rules.
         var httpAddress = new Uri("http://www.vendor.example");
         var httpsAddress = new Uri("https://www.vendor.example");

         properties.Add(TelemetryProperty.ProxyAcsHttpSetting, GetProxyAddressForUri(httpAddress, WebRequest.DefaultWebProxy));
         properties.Add(TelemetryProperty.ProxyAcsHttpsSetting, GetProxyAddressForUri(httpsAddress, WebRequest.DefaultWebProxy));

         setup.Add(new TelemetryRecord { Label = "ProxyConfiguration", Category = TelemetryCategory.System, Properties = properties });

         return setup;
      }

      /// <summary>
      /// This is an iterator, so the context values are read only when the result is enumerated;
      /// GetTelemetryAsync does that at once through AddRange.
      /// </summary>
      private IEnumerable<TelemetryRecord> GetSystemIdentificationRecords()
      {
         var setup = new TelemetryRecord { Label = "SystemIdentification", Category = TelemetryCategory.System };
         // Nullable counters use ?. so that an unset counter adds a null value instead of
         // throwing; the string ids are copied as they are.
         setup.Properties = new TelemetryProperties
         {
            { TelemetryProperty.UserId, telemetryContext.UserId },
            { TelemetryProperty.UserIdGeneration, telemetryContext.UserIdGeneration?.ToString(CultureInfo.InvariantCulture) },
            { TelemetryProperty.TrialUserId, telemetryContext.TrialUserId },
            { TelemetryProperty.TrialUserIdChanges, telemetryContext.TrialUserIdChanges?.ToString(CultureInfo.InvariantCulture) },
            { TelemetryProperty.HardwareHashCount, telemetryContext.HardwareHashCount?.ToString(CultureInfo.InvariantCulture) },
            { TelemetryProperty.HardwareHashChanges, telemetryContext.HardwareHashChanges?.ToString(CultureInfo.InvariantCulture) }
         };
         yield return setup;
      }

      /// <summary>
      /// Gets the proxy address for <see cref="testAddress"/>.
      /// </summary>
      /// <param name="testAddress"> The test address. </param>
      /// <param name="proxy"> The proxy. </param>
      /// <returns> The proxy address. </returns>
      private static string GetProxyAddressForUri(Uri testAddress, IWebProxy proxy)
      {
         // A bypassed destination means no proxy is used for it, which is reported with the same
         // marker as the no-proxy case below.
         if (proxy.IsBypassed(testAddress))
         {
            return "<DIRECT>";
         }

         // GetProxy hands back the destination itself when no proxy applies, so a null result or
         // one equal to testAddress both mean a direct connection; Uri equality compares values,
         // not references.
         var result = proxy.GetProxy(testAddress);
         if (result == null || result == testAddress)
         {
            return "<DIRECT>";
         }

         // The suffix check is ordinal and therefore case-sensitive. A proxy on the product's own
         // domain is reported by a fixed marker instead of a hash.
         if (result.Host.EndsWith("vendor.example", StringComparison.Ordinal))
         {
            return "<VENDOR>";
         }

         return HashAddress(result.AbsoluteUri);
      }

      /// <summary>
      /// Hashes the address.
      /// </summary>
      /// <param name="input">The input.</param>
      /// <returns>
      /// The hashed value.
      /// </returns>
      private static string HashAddress(string input)
      {
         return Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(input)));
      }

      #endregion
   }
}
