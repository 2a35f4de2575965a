/*
 * Collects hardware and operating-system details from WMI queries and from Windows Forms screen
 * data, and sends them as System-category telemetry entities tagged with the caller's session
 * parse id. SendSystemTelemetry fills one dictionary from the processor, operating-system and
 * computer-system queries. It adds an NVR flag and a hashed system id, then sends that dictionary
 * as the SystemSetup entity. It then sends separate entities for each disk, partition and volume
 * combination, and for each monitor, screen, video controller and memory module. Every gathering
 * step except SendResolutions catches its own exceptions, so a failing query leaves out only its
 * own properties or entities.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Management;
using System.Windows.Forms;
using CA.Core.Nvr;
using CA.Core.OS;
using CA.Core.Telemetring.Extensions;
using CA.Core.Telemetring.Models;
using Telvonex.Telemetry;

namespace CA.Core.Telemetring
{
  internal class TelemetrySystemService : ITelemetrySystemService
  {
    /// <summary>
    /// Used only for the SystemIsTelvonexNvr flag.
    /// </summary>
    private readonly INvrDetectionService nvrDetectionService;

    public TelemetrySystemService(INvrDetectionService nvrDetectionService)
    {
      this.nvrDetectionService = nvrDetectionService;
    }

    /// <summary>
    /// The same sessionParseId is put into the SystemSetup entity and into every per-device entity
    /// sent afterwards, which ties them to one run.
    /// </summary>
    public void SendSystemTelemetry(string sessionParseId)
    {
      var properties = new Dictionary<TelemetryProperty, string>();

      // Each helper adds only the properties WMI returned and reports its own failures, so the
      // dictionary may be partly filled. Dictionary.Add throws on a repeated key; the keys added
      // by the three helpers and the lines below are all different.
      GetAndSetCpuProperties(properties);
      GetAndSetSystemProperties(properties);
      GetAndSetComputerProperties(properties);

      // The bool is formatted with the invariant culture, giving "True" or "False".
      properties.Add(TelemetryProperty.SystemIsTelvonexNvr, nvrDetectionService.IsTelvonexNvr.ToString(CultureInfo.InvariantCulture));
      properties.Add(TelemetryProperty.SessionParseId, sessionParseId);

      // The volume serial is combined with the machine identifier and hashed, so the raw
      // identifiers are never sent as the system id.
      string volumeSerial = Identification.GetVolumeSerial().ToString(CultureInfo.InvariantCulture);
      properties.Add(TelemetryProperty.SystemId, Telemetry.ComputeHash($"TelvonexMachineId {Identification.MachineIdentifier} {volumeSerial}"));

      // This summary entity is sent before any of the per-device entities below.
      var telemetry = new TelemetryEntity
      {
        Label = "SystemSetup",
        Category = TelemetryCategory.System,
        Properties = properties
      };

      Telemetry.SendEntity(telemetry);

      // Each sender below runs its own query and sends its own entities. An exception that one of
      // them catches does not stop the later ones.
      SendDiskPartitions(sessionParseId);
      SendMonitors(sessionParseId);
      SendResolutions(sessionParseId);
      SendVideoControllers(sessionParseId);
      SendMemoryParts(sessionParseId);
    }

    /// <summary>
    /// Reads only the first Win32_ComputerSystem instance. An empty result makes First throw, and
    /// the catch reports it, so no computer properties are added.
    /// </summary>
    private static void GetAndSetComputerProperties(IDictionary<TelemetryProperty, string> properties)
    {
      try
      {
        ManagementObject computerInformation = new ManagementObjectSearcher("select * from Win32_ComputerSystem").Get().Cast<ManagementObject>().First();

        string manufacturer;
        // Each TryGet call adds its key only when it succeeds; a missing or unreadable WMI
        // property simply leaves that key out.
        if (computerInformation.TryGetString("Manufacturer", out manufacturer))
        {
          properties.Add(TelemetryProperty.ComputerManufacturer, manufacturer);
        }

        string model;
        if (computerInformation.TryGetString("Model", out model))
        {
          properties.Add(TelemetryProperty.ComputerModel, model);
        }

        ulong totalPhysicalMemory;
        if (computerInformation.TryGetULong("TotalPhysicalMemory", out totalPhysicalMemory))
        {
          // The byte count is converted with ConvertToMegabytes before formatting, so this value
          // is not in raw bytes.
          properties.Add(TelemetryProperty.ComputerTotalPhysicalMemory, totalPhysicalMemory.ConvertToMegabytes().ToString(CultureInfo.InvariantCulture));
        }
      }
      catch (Exception exception)
      {
        Telemetry.Exception(TelemetryCategory.System, exception);
      }
    }

    /// <summary>
    /// Reads only the first Win32_OperatingSystem instance and copies its version, limit,
    /// architecture and serial fields into the shared dictionary.
    /// </summary>
    private static void GetAndSetSystemProperties(IDictionary<TelemetryProperty, string> properties)
    {
      try
      {
        // First throws when the query returns nothing, so the catch below receives an empty result
        // as well as a query failure.
        ManagementObject operatingSystem = new ManagementObjectSearcher("select * from Win32_OperatingSystem").Get().Cast<ManagementObject>().First();

        string caption;
        if (operatingSystem.TryGetString("Caption", out caption))
        {
          properties.Add(TelemetryProperty.SystemOsName, caption);
        }

        string version;
        if (operatingSystem.TryGetString("Version", out version))
        {
          properties.Add(TelemetryProperty.SystemOsVersion, version);
        }

        string buildNumber;
        if (operatingSystem.TryGetString("BuildNumber", out buildNumber))
        {
          properties.Add(TelemetryProperty.SystemOsBuild, buildNumber);
        }

        uint maxNumberOfProcesses;
        if (operatingSystem.TryGetUInt("MaxNumberOfProcesses", out maxNumberOfProcesses))
        {
          properties.Add(TelemetryProperty.SystemOsMaxProcessCount, maxNumberOfProcesses.ToString(CultureInfo.InvariantCulture));
        }

        ulong maxProcessMemorySize;
        // The value read here is "MaxProcessMemorySize" and it is sent as SystemOsMaxMemory. When
        // TryGetULong fails, the key is simply left out.
        if (operatingSystem.TryGetULong("MaxProcessMemorySize", out maxProcessMemorySize))
        {
          properties.Add(TelemetryProperty.SystemOsMaxMemory, maxProcessMemorySize.ToString(CultureInfo.InvariantCulture));
        }

        string oSArchitecture;
        if (operatingSystem.TryGetString("OSArchitecture", out oSArchitecture))
        {
          properties.Add(TelemetryProperty.SystemOsArchitecture, oSArchitecture);
        }

        string serialNumber;
        if (operatingSystem.TryGetString("SerialNumber", out serialNumber))
        {
          properties.Add(TelemetryProperty.SystemOsSerialNumber, serialNumber);
        }
      }
      catch (Exception exception)
      {
        Telemetry.Exception(TelemetryCategory.System, exception);
      }
    }

    /// <summary>
    /// Reads only the first Win32_Processor instance, so on a machine that reports several
    /// processors only one is described. Numeric fields are formatted with the invariant culture so
    /// that no locale-specific separators appear.
    /// </summary>
    private static void GetAndSetCpuProperties(IDictionary<TelemetryProperty, string> properties)
    {
      try
      {
        ManagementObject processorInformation = new ManagementObjectSearcher("select * from Win32_Processor").Get().Cast<ManagementObject>().First();

        string processorId;
        if (processorInformation.TryGetString("ProcessorId", out processorId))
        {
          properties.Add(TelemetryProperty.CpuId, processorId);
        }

        string socketDesignation;
        if (processorInformation.TryGetString("SocketDesignation", out socketDesignation))
        {
          properties.Add(TelemetryProperty.CpuSocket, socketDesignation);
        }

        string name;
        if (processorInformation.TryGetString("Name", out name))
        {
          properties.Add(TelemetryProperty.CpuName, name);
        }

        string description;
        // The WMI Caption field is stored under CpuDescription, and Name is stored separately
        // under CpuName.
        if (processorInformation.TryGetString("Caption", out description))
        {
          properties.Add(TelemetryProperty.CpuDescription, description);
        }

        ushort addressWidth;
        if (processorInformation.TryGetUShort("AddressWidth", out addressWidth))
        {
          properties.Add(TelemetryProperty.CpuAddressWidth,  addressWidth.ToString(CultureInfo.InvariantCulture));
        }

        ushort dataWidth;
        if (processorInformation.TryGetUShort("DataWidth", out dataWidth))
        {
          properties.Add(TelemetryProperty.CpuDataWidth, dataWidth.ToString(CultureInfo.InvariantCulture));
        }

        ushort architecture;
        if (processorInformation.TryGetUShort("Architecture", out architecture))
        {
          properties.Add(TelemetryProperty.CpuArchitecture, architecture.ToString(CultureInfo.InvariantCulture));
        }

        uint maxClockSpeed;
        if (processorInformation.TryGetUInt("MaxClockSpeed", out maxClockSpeed))
        {
          properties.Add(TelemetryProperty.CpuMaxClockSpeed, maxClockSpeed.ToString(CultureInfo.InvariantCulture));
        }

        uint extClock;
        if (processorInformation.TryGetUInt("ExtClock", out extClock))
        {
          properties.Add(TelemetryProperty.CpuExtClock, extClock.ToString(CultureInfo.InvariantCulture));
        }

        uint numberOfCores;
        if (processorInformation.TryGetUInt("NumberOfCores", out numberOfCores))
        {
          properties.Add(TelemetryProperty.CpuNumberOfCores, numberOfCores.ToString(CultureInfo.InvariantCulture));
        }

        uint l2CacheSize;
        if (processorInformation.TryGetUInt("L2CacheSize", out l2CacheSize))
        {
          properties.Add(TelemetryProperty.CpuL2Cache, l2CacheSize.ToString(CultureInfo.InvariantCulture));
        }

        uint l3CacheSize;
        if (processorInformation.TryGetUInt("L3CacheSize", out l3CacheSize))
        {
          properties.Add(TelemetryProperty.CpuL3Cache, l3CacheSize.ToString(CultureInfo.InvariantCulture));
        }

        uint numberOfLogicalProcessors;
        if (processorInformation.TryGetUInt("NumberOfLogicalProcessors", out numberOfLogicalProcessors))
        {
          // NumberOfLogicalProcessors goes to CpuThreads, while ThreadCount further down goes to
          // the separate CpuThreadCount key.
          properties.Add(TelemetryProperty.CpuThreads, numberOfLogicalProcessors.ToString(CultureInfo.InvariantCulture));
        }

        ushort family;
        if (processorInformation.TryGetUShort("Family", out family))
        {
          properties.Add(TelemetryProperty.CpuFamily, family.ToString(CultureInfo.InvariantCulture));
        }

        ushort currentVoltage;
        if (processorInformation.TryGetUShort("CurrentVoltage", out currentVoltage))
        {
          properties.Add(TelemetryProperty.CpuCurrentVoltage, currentVoltage.ToString(CultureInfo.InvariantCulture));
        }

        uint currentClockSpeed;
        if (processorInformation.TryGetUInt("CurrentClockSpeed", out currentClockSpeed))
        {
          properties.Add(TelemetryProperty.CpuCurrentClockSpeed, currentClockSpeed.ToString(CultureInfo.InvariantCulture));
        }

        uint threadCount;
        if (processorInformation.TryGetUInt("ThreadCount", out threadCount))
        {
          properties.Add(TelemetryProperty.CpuThreadCount, threadCount.ToString(CultureInfo.InvariantCulture));
        }

        uint numberOfEnabledCore;
        if (processorInformation.TryGetUInt("NumberOfEnabledCore", out numberOfEnabledCore))
        {
          properties.Add(TelemetryProperty.CpuNumberOfEnabledCore, numberOfEnabledCore.ToString(CultureInfo.InvariantCulture));
        }
      }
      catch (Exception exception)
      {
        Telemetry.Exception(TelemetryCategory.System, exception);
      }
    }
    
    /// <summary>
    /// Sends one MonitorScreen entity for each Screen.AllScreens entry, using Windows Forms data
    /// rather than WMI. Bounds is the full screen and WorkingArea leaves out taskbars and docked
    /// bars. For example, a 1920x1080 screen with a 40-pixel bottom taskbar reports 1920x1080 and
    /// 1920x1040. This method has no exception handler, so anything thrown here reaches the caller
    /// of SendSystemTelemetry.
    /// </summary>
    private static void SendResolutions(string sessionParseId)
    {
      foreach (var screen in Screen.AllScreens)
      {
        // The collection initializer adds every key unconditionally, so each screen entity always
        // carries all eight properties.
        var properties = new Dictionary<TelemetryProperty, string>
        {
          { TelemetryProperty.SessionParseId, sessionParseId },
          { TelemetryProperty.MonitorScreenBitsPerPixel, screen.BitsPerPixel.ToString(CultureInfo.InvariantCulture) },
          { TelemetryProperty.MontiorScreenDeviceName, screen.DeviceName },
          { TelemetryProperty.MonitorScreenAreaWidth, screen.Bounds.Width.ToString(CultureInfo.InvariantCulture) },
          { TelemetryProperty.MonitorScreenAreaHeight, screen.Bounds.Height.ToString(CultureInfo.InvariantCulture) },
          { TelemetryProperty.MonitorScreenWorkingAreaWidth, screen.WorkingArea.Width.ToString(CultureInfo.InvariantCulture) },
          { TelemetryProperty.MonitorScreenWorkingAreaHeight, screen.WorkingArea.Height.ToString(CultureInfo.InvariantCulture) },
          { TelemetryProperty.MonitorScreenPrimary, screen.Primary.ToString(CultureInfo.InvariantCulture) }
        };

        Telemetry.SendEntity(new TelemetryEntity
        {
          Label = "MonitorScreen",
          Category = TelemetryCategory.System,
          Properties = properties
        });
      }
    }

    /// <summary>
    /// Sends one MemoryModule entity for each Win32_PhysicalMemory instance, each starting with the
    /// session id. If an exception stops the loop, entities already sent stay sent and the rest are
    /// skipped.
    /// </summary>
    private static void SendMemoryParts(string sessionParseId)
    {
      try
      {
        var managementObjectSearcher = new ManagementObjectSearcher("select * from Win32_PhysicalMemory");
        var physicalMemoryList = managementObjectSearcher.Get().Cast<ManagementObject>();

        foreach (var memoryPart in physicalMemoryList)
        {
          // A new dictionary for each module keeps one module's values out of the next module's
          // entity.
          var properties = new Dictionary<TelemetryProperty, string>
          {
            { TelemetryProperty.SessionParseId, sessionParseId }
          };

          string manufacturer;
          if (memoryPart.TryGetString("Manufacturer", out manufacturer))
          {
            properties.Add(TelemetryProperty.MemoryManufacturer, manufacturer);
          }

          string bankLabel;
          if (memoryPart.TryGetString("BankLabel", out bankLabel))
          {
            properties.Add(TelemetryProperty.MemoryBankLabel, bankLabel);
          }

          uint positionInRow;
          if (memoryPart.TryGetUInt("PositionInRow", out positionInRow))
          {
            properties.Add(TelemetryProperty.MemoryPositionInRow, positionInRow.ToString(CultureInfo.InvariantCulture));
          }

          uint speed;
          if (memoryPart.TryGetUInt("Speed", out speed))
          {
            properties.Add(TelemetryProperty.MemorySpeed, speed.ToString(CultureInfo.InvariantCulture));
          }

          ulong capacity;
          if (memoryPart.TryGetULong("Capacity", out capacity))
          {
            // Capacity is read as a ulong and converted with ConvertToMegabytes before it is
            // formatted.
            properties.Add(TelemetryProperty.MemoryCapacity, capacity.ConvertToMegabytes().ToString(CultureInfo.InvariantCulture));
          }

          var telemetry = new TelemetryEntity
          {
            Label = "MemoryModule",
            Category = TelemetryCategory.System,
            Properties = properties
          };

          Telemetry.SendEntity(telemetry);
        }
      }
      catch (Exception exception)
      {
        Telemetry.Exception(TelemetryCategory.System, exception);
      }
    }

    /// <summary>
    /// Sends one VideoController entity for each Win32_VideoController instance, each carrying the
    /// name, driver version and adapter memory when they can be read.
    /// </summary>
    private static void SendVideoControllers(string sessionParseId)
    {
      try
      {
        var videoControllers = new ManagementObjectSearcher("select * from Win32_VideoController").Get().Cast<ManagementObject>();

        foreach (var videoController in videoControllers)
        {
          var properties = new Dictionary<TelemetryProperty, string>
          {
            { TelemetryProperty.SessionParseId, sessionParseId }
          };

          string name;
          if (videoController.TryGetString("Name", out name))
          {
            properties.Add(TelemetryProperty.VideoControllerName, name);
          }

          string driverVersion;
          if (videoController.TryGetString("DriverVersion", out driverVersion))
          {
            properties.Add(TelemetryProperty.VideoControllerDriverVersion, driverVersion);
          }

          uint adapterRam;
          // AdapterRAM is read as a uint; when that read fails, the VideoControllerRam key is left
          // out of that controller's entity.
          if (videoController.TryGetUInt("AdapterRAM", out adapterRam))
          {
            properties.Add(TelemetryProperty.VideoControllerRam, adapterRam.ConvertToMegabytes().ToString(CultureInfo.InvariantCulture));
          }

          var telemetry = new TelemetryEntity
          {
            Label = "VideoController",
            Category = TelemetryCategory.System,
            Properties = properties
          };

          Telemetry.SendEntity(telemetry);
        }
      }
      catch (Exception exception)
      {
        Telemetry.Exception(TelemetryCategory.System, exception);
      }
    }

    /// <summary>
    /// Sends one Monitor entity for each WmiMonitorID instance in the root\WMI namespace, rather
    /// than the default namespace the other queries use.
    /// </summary>
    private static void SendMonitors(string sessionParseId)
    {
      try
      {
        var searcher = new ManagementObjectSearcher("root\\WMI", "SELECT * FROM WmiMonitorID");
        var monitors = searcher.Get().Cast<ManagementObject>();

        foreach (var monitor in monitors)
        {
          var properties = new Dictionary<TelemetryProperty, string>
          {
            { TelemetryProperty.SessionParseId, sessionParseId }
          };

          bool active;
          if (monitor.TryGetBoolean("Active", out active))
          {
            properties.Add(TelemetryProperty.MonitorActive, active.ToString(CultureInfo.InvariantCulture));
          }

          string instanceName;
          if (monitor.TryGetString("InstanceName", out instanceName))
          {
            properties.Add(TelemetryProperty.MonitorInstanceName, instanceName);
          }

          string manufacturerName;
          // These WmiMonitorID fields are arrays of character codes, turned into text by
          // TryGetUShortArrayAsString. A field that cannot be converted leaves its key out.
          if (monitor.TryGetUShortArrayAsString("ManufacturerName", out manufacturerName))
          {
            properties.Add(TelemetryProperty.MonitorManufacturerName, manufacturerName);
          }

          string productCodeId;
          if (monitor.TryGetUShortArrayAsString("ProductCodeID", out productCodeId))
          {
            properties.Add(TelemetryProperty.MonitorProductCodeId, productCodeId);
          }

          string serialNumberId;
          if (monitor.TryGetUShortArrayAsString("SerialNumberID", out serialNumberId))
          {
            properties.Add(TelemetryProperty.MonitorSerialNumber, serialNumberId);
          }

          byte weekOfManufacture;
          // The week of manufacture is read as a byte and the year as a ushort, and both are
          // formatted as plain invariant numbers.
          if (monitor.TryGetByte("WeekOfManufacture", out weekOfManufacture))
          {
            properties.Add(TelemetryProperty.MonitorWeekOfManufacture, weekOfManufacture.ToString(CultureInfo.InvariantCulture));
          }

          ushort yearOfManufacture;
          if (monitor.TryGetUShort("YearOfManufacture", out yearOfManufacture))
          {
            properties.Add(TelemetryProperty.MonitorYearOfManufacture, yearOfManufacture.ToString(CultureInfo.InvariantCulture));
          }

          string userFriendlyName;
          if (monitor.TryGetUShortArrayAsString("UserFriendlyName", out userFriendlyName))
          {
            properties.Add(TelemetryProperty.MonitorUserFriendlyName, userFriendlyName);
          }

          var telemetry = new TelemetryEntity
          {
            Label = "Monitor",
            Category = TelemetryCategory.System,
            Properties = properties
          };

          Telemetry.SendEntity(telemetry);
        }
      }
      catch (ManagementException)
      {
      }
      catch (Exception exception)
      {
        Telemetry.Exception(TelemetryCategory.System, exception);
      }
    }

    /// <summary>
    /// Walks each disk drive to its related partitions and then to each partition's logical disks.
    /// It sends one SystemDisk entity per logical disk, with the drive and partition fields
    /// repeated in each. For example, a drive with two partitions holding one volume each yields
    /// two entities with the same DiskModel and DiskSize. A drive with no partitions, or a
    /// partition with no logical disk, yields no entity. One exception ends the whole walk, and
    /// entities already sent remain.
    /// </summary>
    private static void SendDiskPartitions(string sessionParseId)
    {
      try
      {
        var diskDrives = new ManagementObjectSearcher("select * from Win32_DiskDrive").Get().Cast<ManagementObject>();

        foreach (var diskDrive in diskDrives)
        {
          // GetRelated follows WMI associations from this drive instance, here to the partitions
          // on it.
          var partitions = diskDrive.GetRelated("Win32_DiskPartition").Cast<ManagementObject>();

          foreach (var partition in partitions)
          {
            var logicalDisks = partition.GetRelated("Win32_LogicalDisk").Cast<ManagementObject>();
            
            foreach (var logicalDisk in logicalDisks)
            {
              // The dictionary is rebuilt for every logical disk, so drive and partition values
              // are read again each time rather than shared between entities.
              var properties = new Dictionary<TelemetryProperty, string>
              {
                { TelemetryProperty.SessionParseId, sessionParseId }
              };

              string deviceId;
              if (diskDrive.TryGetString("DeviceId", out deviceId))
              {
                properties.Add(TelemetryProperty.DiskDeviceId, deviceId);
              }

              string model;
              if (diskDrive.TryGetString("Model", out model))
              {
                properties.Add(TelemetryProperty.DiskModel, model);
              }

              ulong diskSize;
              if (diskDrive.TryGetULong("Size", out diskSize))
              {
                properties.Add(TelemetryProperty.DiskSize, diskSize.ConvertToMegabytes().ToString(CultureInfo.InvariantCulture));
              }

              string diskStatus;
              if (diskDrive.TryGetString("Status", out diskStatus))
              {
                properties.Add(TelemetryProperty.DiskStatus, diskStatus);
              }

              string partitionName;
              if (partition.TryGetString("Name", out partitionName))
              {
                properties.Add(TelemetryProperty.PartitionName, partitionName);
              }

              string partitionType;
              if (partition.TryGetString("Type", out partitionType))
              {
                properties.Add(TelemetryProperty.PartitionType, partitionType);
              }

              bool bootPartition;
              if (partition.TryGetBoolean("BootPartition", out bootPartition))
              {
                properties.Add(TelemetryProperty.PartitionBoot, bootPartition.ToString(CultureInfo.InvariantCulture));
              }

              string logicalName;
              if (logicalDisk.TryGetString("Name", out logicalName))
              {
                properties.Add(TelemetryProperty.LogicalDiskName, logicalName);
              }

              string fileSystem;
              if (logicalDisk.TryGetString("FileSystem", out fileSystem))
              {
                properties.Add(TelemetryProperty.LogicalFileSystem, fileSystem);
              }

              uint driveType;
              if (logicalDisk.TryGetUInt("DriveType", out driveType))
              {
                // The numeric DriveType code from WMI is sent as is, not mapped to a name.
                properties.Add(TelemetryProperty.LogicalDriveType, driveType.ToString(CultureInfo.InvariantCulture));
              }

              bool compressed;
              if (logicalDisk.TryGetBoolean("Compressed", out compressed))
              {
                properties.Add(TelemetryProperty.LogicalCompressed, compressed.ToString(CultureInfo.InvariantCulture));
              }

              ulong logicalSize;
              if (logicalDisk.TryGetULong("Size", out logicalSize))
              {
                // The logical size and free space are both converted with ConvertToMegabytes, the
                // same as the drive size above.
                properties.Add(TelemetryProperty.LogicalSize, logicalSize.ConvertToMegabytes().ToString(CultureInfo.InvariantCulture));
              }

              ulong freeSpace;
              if (logicalDisk.TryGetULong("FreeSpace", out freeSpace))
              {
                properties.Add(TelemetryProperty.LogicalFreeSpace, freeSpace.ConvertToMegabytes().ToString(CultureInfo.InvariantCulture));
              }

              var telemetry = new TelemetryEntity
              {
                Label = "SystemDisk",
                Category = TelemetryCategory.System,
                Properties = properties
              };

              Telemetry.SendEntity(telemetry);
            }    
          }
        }
      }
      catch (Exception exception)
      {
        Telemetry.Exception(TelemetryCategory.System, exception);
      }
    }
  }
}
