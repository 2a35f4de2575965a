namespace CA.Core.Tests.Host
{
    using System;
    using System.Collections.Generic;

    using CA.Core.ApplicationSettings;

    /// <summary>The host server's default values.</summary>
    public class ServerDefaultValues : IServerDefaultValues
    {
        public int DefaultBonjourPort => 5353;
        public bool DefaultUseBonjourDiscovery => true;
        public bool DefaultUseWebServicesDiscovery => true;
        public int DefaultBackupCount => 7;
        public string DefaultDatabaseBackupDir => "Backup";
        public int DefaultDailyDatabaseJobsHour => 3;
        public int DefaultDailyDatabaseJobsMinute => 0;
        public string DefaultMainDatabasePath => "Main.db";
        public string DefaultLogDatabasePath => "Log.db";
        public string DefaultRecordingDatabasePath => "Recording.db";
        public string PublicPrerecordedVideosDirectory => "Prerecorded";
        public int DefaultDailyDeviceJobsHour => 4;
        public int DefaultDailyDeviceJobsMinute => 0;
        public string DefaultFriendlyName => "Server";
        public int DatabaseServerType => 0;
        public int DatabaseMaxPoolSize => 100;
        public int DefaultReverseProxyPort => 443;
        public int DefaultReverseProxyPortInternal => 55760;
        public int ReverseProxyPortInternalOffset => 8;
        public int ReverseProxyPortFallbackOffset => 9;
        public int DefaultRemotingBasePort => 55752;
        public int DefaultRemotingPortOffset => 0;
        public int DefaultOldTcpPortOffset => 2;
        public int MinBackupCount => 1;
        public int MaxBackupCount => 30;
        public int FirmwareUpgradeBatchSize => 10;
        public IList<string> ObsoleteDeviceModelNames { get; } = new List<string>();
        public bool IsSeparatingCameraAndAuxDeviceStatusLogs => false;
        public TimeSpan ErrorStatusRecheckInterval => TimeSpan.FromMinutes(1);
        public TimeSpan HttpStatusRecheckInterval => TimeSpan.FromMinutes(1);
        public TimeSpan MulticastRequestInterval => TimeSpan.FromMinutes(5);
        public bool UseMpeg4ForOnvifDevices => false;
        public string DefaultReportPrefix => "Report";
        public bool IsFirewallConfigured => false;
    }
}
