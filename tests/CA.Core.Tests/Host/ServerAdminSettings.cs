namespace CA.Core.Tests.Host
{
    using System;
    using System.Collections.Generic;

    using CA.Core.ApplicationSettings;

    /// <summary>The host server's stored settings, kept in memory; unset values read as null.</summary>
    public class ServerAdminSettings : IServerAdminSettings
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public int? GetBackupCount() => Get<int?>("BackupCount");
        public string GetBackupDirectory() => Get<string>("BackupDirectory");
        public int? GetDailyDatabaseJobsHour() => Get<int?>("DailyDatabaseJobsHour");
        public int? GetDailyDatabaseJobsMinute() => Get<int?>("DailyDatabaseJobsMinute");
        public int? GetDatabaseServerType() => Get<int?>("DatabaseServerType");
        public int? GetDatabaseMaxPoolSize() => Get<int?>("DatabaseMaxPoolSize");
        public int? GetDailyDeviceJobsHour() => Get<int?>("DailyDeviceJobsHour");
        public int? GetDailyDeviceJobsMinute() => Get<int?>("DailyDeviceJobsMinute");
        public string GetCaCertificateId() => Get<string>("CaCertificateId");
        public void SetCaCertificateId(string caCertificateId) => values["CaCertificateId"] = caCertificateId;
        public bool? GetRebootRequired() => Get<bool?>("RebootRequired");
        public bool? GetIsFirewallConfigured() => Get<bool?>("IsFirewallConfigured");
        public int? GetPortNumberBase() => Get<int?>("PortNumberBase");
        public int? GetReverseProxyPort() => Get<int?>("ReverseProxyPort");
        public int? GetReverseProxyPortInternal() => Get<int?>("ReverseProxyPortInternal");
        public int? GetNumberOfTransactionsForWarning() => Get<int?>("NumberOfTransactionsForWarning");
        public string GetServerFriendlyName() => Get<string>("ServerFriendlyName");
        public int? GetNumberOfParallelUpgradeJobs() => Get<int?>("NumberOfParallelUpgradeJobs");
        public string GetLicensePortalUrlRoot() => Get<string>("LicensePortalUrlRoot");
        public string GetLicensePortalPublicUrl() => Get<string>("LicensePortalPublicUrl");
        public string GetSiteDesignerUrl() => Get<string>("SiteDesignerUrl");
        public string GetDefaultRecordingStorageDrive() => Get<string>("DefaultRecordingStorageDrive");
        public int? GetBonjourPort() => Get<int?>("BonjourPort");
        public bool? GetAllowUnsupportedThirdPartyDevices() => Get<bool?>("AllowUnsupportedThirdPartyDevices");
        public void SetBackupCount(int backupCount) => values["BackupCount"] = backupCount;
        public void SetBackupDirectory(string backupDirectory) => values["BackupDirectory"] = backupDirectory;
        public void SetRebootRequired(bool value) => values["RebootRequired"] = value;
        public void SetPortNumberBase(int port) => values["PortNumberBase"] = port;
        public void SetReverseProxyPort(int port) => values["ReverseProxyPort"] = port;
        public void SetReverseProxyPortInternal(int port) => values["ReverseProxyPortInternal"] = port;
        public void SetIsAivTestOngoing(bool isAivTestOngoing) => values["IsAivTestOngoing"] = isAivTestOngoing;
        public bool IsAivTestOngoing() => Get<bool>("IsAivTestOngoing");
        public void SetServerFriendlyName(string serverFriendlyName) => values["ServerFriendlyName"] = serverFriendlyName;
        public void SetIsFirewallConfigured(bool permissionToAddFirewallRules) => values["IsFirewallConfigured"] = permissionToAddFirewallRules;
        public TimeSpan? GetErrorStatusRecheckInterval() => Get<TimeSpan?>("ErrorStatusRecheckInterval");
        public TimeSpan? GetHttpStatusRecheckInterval() => Get<TimeSpan?>("HttpStatusRecheckInterval");
        public TimeSpan? GetMulticastRequestInterval() => Get<TimeSpan?>("MulticastRequestInterval");
        public bool GetUseSnapshotCache() => Get<bool>("UseSnapshotCache");
        public int? GetParallelComponentInstallations() => Get<int?>("ParallelComponentInstallations");
        public bool? GetIsTls11DisabledByDefault() => Get<bool?>("IsTls11DisabledByDefault");
        public bool? GetIsTls11Enabled() => Get<bool?>("IsTls11Enabled");
        public bool? GetIsInVehicleSolution() => Get<bool?>("IsInVehicleSolution");
        public bool? GetIsResetCertificateAuthorityRequested() => Get<bool?>("IsResetCertificateAuthorityRequested");
        public void SetIsResetCertificateAuthorityRequested(bool isResetCertificateAuthorityRequested) => values["IsResetCertificateAuthorityRequested"] = isResetCertificateAuthorityRequested;

        private T Get<T>(string name) => values.TryGetValue(name, out var value) ? (T)value : default;
    }
}
