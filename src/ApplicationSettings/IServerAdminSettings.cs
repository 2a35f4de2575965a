using System;

namespace CA.Core.ApplicationSettings;

/// <summary>
/// Getters return null when a setting is not stored, so callers can fall back to
/// IServerDefaultValues.
/// </summary>
public interface IServerAdminSettings
{
    int? GetBackupCount();
    string GetBackupDirectory();
    int? GetDailyDatabaseJobsHour();
    int? GetDailyDatabaseJobsMinute();
    /// <summary>
    /// Returned as a raw integer; its meaning is defined by the implementation.
    /// </summary>
    int? GetDatabaseServerType();
    /// <summary>
    /// Max pool size for each connection link - will create a single link per tenant (2 connections each) and every part can open multiple connections on its own link
    /// </summary>
    int? GetDatabaseMaxPoolSize();
    int? GetDailyDeviceJobsHour();
    int? GetDailyDeviceJobsMinute();
    /// <summary>
    /// Identifier of the CA certificate to use; SetCaCertificateId writes it back.
    /// </summary>
    string GetCaCertificateId();
    void SetCaCertificateId(string caCertificateId);
    bool? GetRebootRequired();
    bool? GetIsFirewallConfigured();
    /// <summary>
    /// Base value from which every offset-based port is computed; changing it moves all those
    /// ports.
    /// </summary>
    int? GetPortNumberBase();
    int? GetReverseProxyPort();
    int? GetReverseProxyPortInternal();
    int? GetNumberOfTransactionsForWarning();
    string GetServerFriendlyName();
    int? GetNumberOfParallelUpgradeJobs();
    string GetLicensePortalUrlRoot();
    string GetLicensePortalPublicUrl();
    string GetSiteDesignerUrl();
    string GetDefaultRecordingStorageDrive();
    int? GetBonjourPort();
    bool? GetAllowUnsupportedThirdPartyDevices();

    /// <summary>
    /// Setters take non-null values, so a setting cannot be cleared back to "unset" through them.
    /// </summary>
    void SetBackupCount(int backupCount);
    void SetBackupDirectory(string backupDirectory);
    void SetRebootRequired(bool value);
    void SetPortNumberBase(int port);
    void SetReverseProxyPort(int port);
    void SetReverseProxyPortInternal(int port);
    /// <summary>
    /// This flag pair is the only bool here without a nullable getter.
    /// </summary>
    void SetIsAivTestOngoing(bool isAivTestOngoing);
    bool IsAivTestOngoing();
    void SetServerFriendlyName(string serverFriendlyName);
    void SetIsFirewallConfigured(bool permissionToAddFirewallRules);

    /// <summary>
    /// Interval overrides for status polling; null means the default from IServerDefaultValues
    /// applies.
    /// </summary>
    TimeSpan? GetErrorStatusRecheckInterval();
    TimeSpan? GetHttpStatusRecheckInterval();
    TimeSpan? GetMulticastRequestInterval();
    /// <summary>
    /// Returns a plain bool with no nullable "not set" state.
    /// </summary>
    bool GetUseSnapshotCache();

    /// <summary>
    /// The number of parallel installations performed on a device.
    /// </summary>
    int? GetParallelComponentInstallations();
    /// <summary>
    /// When false, TLS 1.1 is disabled if it is not configured for the server machine. Ignored if TLS 1.1 is enabled for the machine.
    /// </summary>
    bool? GetIsTls11DisabledByDefault();
    /// <summary>
    /// Whether to use TLS 1.1. Software variable. If null, the TLS 1.2 determination will be based upon the target framework version.
    /// This allows backwards compatibility when TLS 1.1 was enabled by default except for .NET 4.7.1 and upwards.
    /// </summary>
    bool? GetIsTls11Enabled();

    bool? GetIsInVehicleSolution();

    /// <summary>
    /// This request flag is read and reset through its own setter below.
    /// </summary>
    bool? GetIsResetCertificateAuthorityRequested();

    void SetIsResetCertificateAuthorityRequested(bool isResetCertificateAuthorityRequested);
}
