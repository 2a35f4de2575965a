using System;
using System.Collections.Generic;

namespace CA.Core.ApplicationSettings;

/// <summary>
/// Fallback values used when an admin setting has no stored value.
/// </summary>
public interface IServerDefaultValues
{
    int DefaultBonjourPort { get; }
    bool DefaultUseBonjourDiscovery { get; }
    bool DefaultUseWebServicesDiscovery { get; }
    /// <summary>
    /// A backup count is expected to lie between MinBackupCount and MaxBackupCount.
    /// </summary>
    int DefaultBackupCount { get; }
    string DefaultDatabaseBackupDir { get; }
    int DefaultDailyDatabaseJobsHour { get; }
    int DefaultDailyDatabaseJobsMinute { get; }
    string DefaultMainDatabasePath { get; }
    string DefaultLogDatabasePath { get; }
    string DefaultRecordingDatabasePath { get; }
    string PublicPrerecordedVideosDirectory { get; }
    int DefaultDailyDeviceJobsHour { get; }
    int DefaultDailyDeviceJobsMinute { get; }
    string DefaultFriendlyName { get; }
    int DatabaseServerType { get; }
    int DatabaseMaxPoolSize { get; }
    int DefaultReverseProxyPort { get; }
    int DefaultReverseProxyPortInternal { get; }
    /// <summary>
    /// Added to the port number base to derive the internal reverse proxy port.
    /// </summary>
    int ReverseProxyPortInternalOffset { get; }
    /// <summary>
    /// An alternative offset for the reverse proxy port.
    /// </summary>
    int ReverseProxyPortFallbackOffset { get; }
    int DefaultRemotingBasePort { get; }
    int DefaultRemotingPortOffset { get; }
    int DefaultOldTcpPortOffset { get; }
    int MinBackupCount { get; }
    int MaxBackupCount { get; }

    /// <summary>
    /// The maximum number of Telvonex devices with a job type (FirmwareUpgrade/Configuration) 
    /// considered for parallel running at a time for a single site.
    /// For V10.1 we are reusing the number of parallel component installations as the static reference for the FirmwareUpgradeBatchSize,
    /// but if the defaults would change for any of the values in the future, they have to be updated in one of the two ways:
    /// - in addition to the component installations use a separate value for the FirmwareUpgradeBatchSize
    /// - or in the ComponentConfigurationsBundled.json the default values for both the components and the FirmwareUpgradeBatchSize should be changed.
    /// </summary>
    int FirmwareUpgradeBatchSize { get; }

    /// <summary>
    /// Device model names treated as obsolete.
    /// </summary>
    IList<string> ObsoleteDeviceModelNames { get; }
    
    /// <summary>
    /// Indicates whether the camera and aux device status polling should use separate log files
    /// </summary>
    bool IsSeparatingCameraAndAuxDeviceStatusLogs { get; }

    TimeSpan ErrorStatusRecheckInterval { get; }

    TimeSpan HttpStatusRecheckInterval { get; }

    TimeSpan MulticastRequestInterval { get; }

    /// <summary>
    /// If true, we use mpeg4 profile for onvif devices
    /// </summary>
    bool UseMpeg4ForOnvifDevices { get; }

    string DefaultReportPrefix { get; }

    /// <summary>
    /// Determines if firewall is configured properly by default
    /// </summary>
    bool IsFirewallConfigured { get; }
}
