/*
 * Gathers string constants for telemetry names, reasons, view frame kinds and exception sources in
 * one place. Most use nameof, so each value is exactly its own identifier text, and renaming the
 * constant changes the string as well. A few are literals whose text differs from the name: they
 * drop a prefix, change casing or contain dots. As const members, the values are compiled into
 * every referencing assembly, so an altered value takes effect there only after that assembly is
 * rebuilt.
 */
namespace CA.Core.Telemetering
{
    /// <summary>
    /// The class is static and holds only const fields, so it keeps no state and cannot be
    /// instantiated. Members are read as TelemetryConstants.TabOpen and so on.
    /// </summary>
    public static class TelemetryConstants
    {
        /// <summary>
        /// nameof is evaluated at compile time and takes only the identifier, so naming a constant
        /// inside its own initializer is legal; LanguageChange becomes "LanguageChange".
        /// </summary>
        public const string LanguageChange = nameof(LanguageChange);
        public const string TabMove = nameof(TabMove);
        public const string TabAdd = nameof(TabAdd);
        public const string TabRemove = nameof(TabRemove);
        public const string TabOpen = nameof(TabOpen);

        /// <summary>
        /// Each value is case-sensitive text, so ServerConnectionFailed equals
        /// "ServerConnectionFailed" under ordinal comparison but not "serverconnectionfailed".
        /// </summary>
        public const string ServerConnected = nameof(ServerConnected);
        public const string ServerDisconnected = nameof(ServerDisconnected);
        public const string ServerConnectionFailed = nameof(ServerConnectionFailed);
        public const string ServerReconnecting = nameof(ServerReconnecting);

        /// <summary>
        /// These values start with CertificateAuthority because the identifiers do, and
        /// CheckCertificateAuthorityOrigin keeps its Check prefix the same way.
        /// </summary>
        public const string CertificateAuthorityImport = nameof(CertificateAuthorityImport);
        public const string CertificateAuthorityGenerate = nameof(CertificateAuthorityGenerate);
        public const string CertificateAuthorityMissing = nameof(CertificateAuthorityMissing);
        public const string CheckCertificateAuthorityOrigin = nameof(CheckCertificateAuthorityOrigin);
        /// <summary>
        /// Unlike its neighbours this is a literal, so the value is just "UnknownError" with no
        /// CertificateAuthority prefix, and renaming the constant leaves it unchanged.
        /// </summary>
        public const string CertificateAuthorityUnknownError = "UnknownError";
        public const string CertificateAuthorityHealthCheckFailed = nameof(CertificateAuthorityHealthCheckFailed);

        /// <summary>
        /// The two names differ by a plural and by Operation, which gives distinct values:
        /// "RenewDeviceCertificatesOperationResult" versus "RenewDeviceCertificateResult".
        /// </summary>
        public const string RenewDeviceCertificatesOperationResult = nameof(RenewDeviceCertificatesOperationResult);
        public const string RenewDeviceCertificateResult = nameof(RenewDeviceCertificateResult);

        /// <summary>
        /// The three startup variants share the ServerStartupCertificateAuthority prefix, and only
        /// the last word tells Generation, Sync and Reset apart.
        /// </summary>
        public const string ServerStartupCertificateAuthorityGeneration = nameof(ServerStartupCertificateAuthorityGeneration);
        public const string ServerStartupCertificateAuthoritySync = nameof(ServerStartupCertificateAuthoritySync);
        public const string ServerStartupCertificateAuthorityReset = nameof(ServerStartupCertificateAuthorityReset);

        /// <summary>
        /// FacadeCertificateAuthorityGeneration and FacadeCertificateAuthorityImport are separate
        /// values from CertificateAuthorityGenerate and CertificateAuthorityImport above, because
        /// their texts differ.
        /// </summary>
        public const string FacadeCertificateAuthorityGeneration = nameof(FacadeCertificateAuthorityGeneration);
        public const string FacadeCertificateAuthorityImport = nameof(FacadeCertificateAuthorityImport);
        public const string DistributeTelvonexRootCertificates = nameof(DistributeTelvonexRootCertificates);

        public const string DotxEnable = nameof(DotxEnable);
        public const string TelemetryEnable = nameof(TelemetryEnable);
        public const string TelemetryTrackIdChanged = nameof(TelemetryTrackIdChanged);

        public const string ProgramStart = nameof(ProgramStart);
        public const string ProgramStop = nameof(ProgramStop);

        public const string ResourceMonitorDisabled = nameof(ResourceMonitorDisabled);

        public const string ThemeSelected = nameof(ThemeSelected);

        /// <summary>
        /// UserLogOn and UserLogOff keep the capital O of On and Off, so the values are "UserLogOn"
        /// and "UserLogOff", not "UserLogon".
        /// </summary>
        public const string UserLogOn = nameof(UserLogOn);
        public const string UserLogOff = nameof(UserLogOff);
        public const string ClientLogOn = nameof(ClientLogOn);

        public const string HelpOpen = nameof(HelpOpen);

        public const string StorageConfiguration = nameof(StorageConfiguration);

        /// <summary>
        /// Each of these values equals its identifier; for example, DeviceSetHttpsConfiguration is
        /// "DeviceSetHttpsConfiguration" with Https in mixed case.
        /// </summary>
        public const string DeviceInstalled = nameof(DeviceInstalled);
        public const string DeviceAdd = nameof(DeviceAdd);
        public const string DeviceRemove = nameof(DeviceRemove);
        public const string CameraAdd = nameof(CameraAdd);
        public const string CameraRemove = nameof(CameraRemove);
        public const string DeviceReplace = nameof(DeviceReplace);
        public const string DeviceSetHttpsConfiguration = nameof(DeviceSetHttpsConfiguration);
        public const string DeviceStartStreaming = nameof(DeviceStartStreaming);
        /// <summary>
        /// StreamingState has no Device prefix, so its value is just "StreamingState" even though
        /// it sits among the device names.
        /// </summary>
        public const string StreamingState = nameof(StreamingState);
        public const string DeviceNotFound = nameof(DeviceNotFound);
        public const string DeviceDisabled = nameof(DeviceDisabled);
        public const string DeviceRemoved = nameof(DeviceRemoved);
        public const string DeviceNtpConfiguration = nameof(DeviceNtpConfiguration);
        /// <summary>
        /// This is a literal without the Date prefix: the value is "TimePeriodSearched", so the
        /// name and value differ, and renaming the constant leaves the value as it is.
        /// </summary>
        public const string DateTimePeriodSearched = "TimePeriodSearched";

        /// <summary>
        /// StreamServerRemoved and StreamServerAdded use the past tense, unlike DeviceAdd and
        /// DeviceRemove above, so the values differ in form too.
        /// </summary>
        public const string StreamServerRemoved = nameof(StreamServerRemoved);
        public const string StreamServerAdded = nameof(StreamServerAdded);
        public const string StreamReconnect = nameof(StreamReconnect);

        /// <summary>
        /// The Client prefix keeps these apart from DeviceAdd and CameraAdd: "ClientDeviceAdd" and
        /// "ClientCameraAdd" are distinct strings.
        /// </summary>
        public const string ClientDeviceAdd = nameof(ClientDeviceAdd);
        public const string ClientCameraAdd = nameof(ClientCameraAdd);

        /// <summary>
        /// The first nine names here share the Database prefix, while the four that follow carry no
        /// such prefix in their values.
        /// </summary>
        public const string DatabaseBackupValidationFail = nameof(DatabaseBackupValidationFail);
        public const string DatabaseUpgradeUnsupported = nameof(DatabaseUpgradeUnsupported);
        public const string DatabaseOnDiskStructureNotSupported = nameof(DatabaseOnDiskStructureNotSupported);
        public const string DatabaseMigrationPerformance = nameof(DatabaseMigrationPerformance);
        public const string DatabaseAccessPerformance = nameof(DatabaseAccessPerformance);
        public const string DatabaseCommandFrequency = nameof(DatabaseCommandFrequency);
        public const string DatabaseCommandDuration = nameof(DatabaseCommandDuration);
        public const string DatabaseTableRowCounts = nameof(DatabaseTableRowCounts);
        public const string DatabaseConnectionPoolUsage = nameof(DatabaseConnectionPoolUsage);
        /// <summary>
        /// LatestPrimaryKeySequenceValue, TablespaceSize, DbmsDiskSize and DbmsExtensions evaluate
        /// to their bare names; for example, DbmsDiskSize is "DbmsDiskSize".
        /// </summary>
        public const string LatestPrimaryKeySequenceValue = nameof(LatestPrimaryKeySequenceValue);
        public const string TablespaceSize = nameof(TablespaceSize);
        public const string DbmsDiskSize = nameof(DbmsDiskSize);
        public const string DbmsExtensions = nameof(DbmsExtensions);

        public const string PlaybackShowing = nameof(PlaybackShowing);
        public const string LiveViewShowing = nameof(LiveViewShowing);
        public const string InstantReplayOpened = nameof(InstantReplayOpened);
        public const string InstantReplayClosed = nameof(InstantReplayClosed);

        public const string FirmwareInstallation = nameof(FirmwareInstallation);

        /// <summary>
        /// InstallationVerifierFailedStartUp keeps the capital U in StartUp, so its value is
        /// "InstallationVerifierFailedStartUp".
        /// </summary>
        public const string InstallationVerifierStarted = nameof(InstallationVerifierStarted);
        public const string InstallationVerifierFailedStartUp = nameof(InstallationVerifierFailedStartUp);
        public const string InstallationVerifierFinished = nameof(InstallationVerifierFinished);

        /// <summary>
        /// Monitor is nameof(Monitor), which names this constant itself and yields "Monitor".
        /// </summary>
        public const string SystemIdentification = nameof(SystemIdentification);
        public const string SystemSetup = nameof(SystemSetup);
        public const string SystemDisk = nameof(SystemDisk);
        public const string ServerSetup = nameof(ServerSetup);
        public const string Monitor = nameof(Monitor);
        public const string MonitorScreen = nameof(MonitorScreen);
        public const string VideoController = nameof(VideoController);
        public const string MemoryModule = nameof(MemoryModule);

        public const string ProxyConfiguration = nameof(ProxyConfiguration);

        /// <summary>
        /// From here the view frame values are literals. ViewFrame matches its name, while each
        /// kind below is a bare word; for example, ViewFrameTypeCamera is "Camera".
        /// </summary>
        public const string ViewFrame = "ViewFrame";
        /// <summary>
        /// ViewFrameFolder and ViewFrameWebpage lack Type in their names, yet their values "Folder"
        /// and "Webpage" have the same bare form as the others.
        /// </summary>
        public const string ViewFrameFolder = "Folder";
        public const string ViewFrameTypeAuxDevice = "AuxDevice";
        public const string ViewFrameTypeCamera = "Camera";
        public const string ViewFrameTypeSequence = "Sequence";
        public const string ViewFrameTypeGrid = "Grid";
        public const string ViewFrameTypeMap = "Map";
        public const string ViewFrameTypeHotspot = "Hotspot";
        public const string ViewFrameWebpage = "Webpage";
        public const string ViewFrameTypeLabel = "Label";

        /// <summary>
        /// The reason literals drop the Reason prefix: ReasonCanceledBeforeStarted is
        /// "CanceledBeforeStarted" and ReasonAviServiceUnknownError is "AviServiceUnknownError".
        /// </summary>
        public const string ReasonAviServiceUnknownError = "AviServiceUnknownError";
        public const string ReasonCanceledBeforeStarted = "CanceledBeforeStarted";

        public const string SecureRemoteAccessEnable = nameof(SecureRemoteAccessEnable);
        public const string SecureRemoteAccessDisable = nameof(SecureRemoteAccessDisable);

        public const string LoginGetOrganizations = nameof(LoginGetOrganizations);
        public const string LoginGetAccessToken = nameof(LoginGetAccessToken);
        public const string LoginGetServers = nameof(LoginGetServers);

        public const string GetDataUsageForOrganization = nameof(GetDataUsageForOrganization);

        public const string StartMyTelvonexSession = nameof(StartMyTelvonexSession);
        public const string MyTelvonexSessionExpired = nameof(MyTelvonexSessionExpired);

        public const string ExportClip = nameof(ExportClip);

        public const string CallResult = nameof(CallResult);
        /// <summary>
        /// ACSAPI yields the all-capital "ACSAPI", because the casing of each identifier carries
        /// straight into its value.
        /// </summary>
        public const string ACSAPI = nameof(ACSAPI);
        public const string WindowsClientAPI = nameof(WindowsClientAPI);
        /// <summary>
        /// This literal's casing differs from its name: the value ends in "Api", so an ordinal
        /// comparison with "DetailedWindowsClientAPI" fails, while WindowsClientAPI above keeps
        /// "API".
        /// </summary>
        public const string DetailedWindowsClientAPI = "DetailedWindowsClientApi";
        public const string UnsupportedContentType = nameof(UnsupportedContentType);
        /// <summary>
        /// WindowsClientApiInvalidType spells Api in mixed case and ComponentProxyAPI spells it in
        /// capitals, and each value keeps that casing as written.
        /// </summary>
        public const string WindowsClientApiInvalidType = nameof(WindowsClientApiInvalidType);
        public const string ComponentProxyAPI = nameof(ComponentProxyAPI);

        public const string DeviceDiscovery = nameof(DeviceDiscovery);

        /// <summary>
        /// CustomErrorAddDeviceWithoutName is one long identifier, so its value is the whole name
        /// with no separators.
        /// </summary>
        public const string CustomErrorAddDeviceWithoutName = nameof(CustomErrorAddDeviceWithoutName);

        public const string JobStatus = nameof(JobStatus);

        public const string NewAcsVersionDownloadedFromClient = nameof(NewAcsVersionDownloadedFromClient);
        public const string NewAcsVersionBarItemClicked = nameof(NewAcsVersionBarItemClicked);
        public const string NewAcsVersionConfigurationPageLinkClicked = nameof(NewAcsVersionConfigurationPageLinkClicked);

        public const string MediaProfileChange = nameof(MediaProfileChange);
        public const string StreamingProfileChange = nameof(StreamingProfileChange);

        public const string SiteDesignerProjectInstalled = nameof(SiteDesignerProjectInstalled);

        public const string InstallationCompleted = nameof(InstallationCompleted);

        /// <summary>
        /// WebPageOpened capitalises the P while RegisteredWebpage does not, and the values keep
        /// that difference: "WebPageOpened" versus "RegisteredWebpage".
        /// </summary>
        public const string RegisteredWebpage = nameof(RegisteredWebpage);
        public const string WebPageOpened = nameof(WebPageOpened);
        public const string WebProxyRequestBlocked = nameof(WebProxyRequestBlocked);

        public const string PluginHasFaultedState = nameof(PluginHasFaultedState);
        public const string InstalledServerPlugin = nameof(InstalledServerPlugin);

        public const string WebPageIconConversionError = nameof(WebPageIconConversionError);

        public const string ExceptionGroupCreated = nameof(ExceptionGroupCreated);
        public const string ExceptionGroupStatistics = nameof(ExceptionGroupStatistics);

        public const string EntityFrameworkError = nameof(EntityFrameworkError);
        public const string SystemControlUnitAdded = nameof(SystemControlUnitAdded);

        public const string UploadedVideos = nameof(UploadedVideos);
        public const string PortsBlocked = nameof(PortsBlocked);
        public const string FeatureToggle = nameof(FeatureToggle);
        public const string ActionRule = nameof(ActionRule);
        /// <summary>
        /// Action and Trigger are nameof applied to the constants themselves. With no using System
        /// in this file, Action here names this member, and either way the value is "Action".
        /// </summary>
        public const string Action = nameof(Action);
        public const string Trigger = nameof(Trigger);

        /// <summary>
        /// DeadLockDetected keeps the capital L, so its value is "DeadLockDetected".
        /// </summary>
        public const string DeadLockDetected = nameof(DeadLockDetected);

        public const string ClientSettingsValues = nameof(ClientSettingsValues);
        public const string DeepLinkEvent = nameof(DeepLinkEvent);
        public const string ColumnsContextMenu = nameof(ColumnsContextMenu);

        /// <summary>
        /// Six SystemBackup names share one prefix, and only the ending tells
        /// SystemBackupDatabaseSummary apart from SystemBackupSummary.
        /// </summary>
        public const string SystemBackupArchive = nameof(SystemBackupArchive);
        public const string SystemBackupSummary = nameof(SystemBackupSummary);
        public const string SystemBackupError = nameof(SystemBackupError);
        public const string SystemBackupPluginCompletion = nameof(SystemBackupPluginCompletion);
        public const string SystemBackupDatabaseSummary = nameof(SystemBackupDatabaseSummary);
        public const string SystemBackupDatabaseCluster = nameof(SystemBackupDatabaseCluster);

        /// <summary>
        /// UpdateServiceAgent is a value of its own and also the prefix of the Schedule and Manual
        /// variants, which are separate strings.
        /// </summary>
        public const string UpdateServiceAgentSchedule = nameof(UpdateServiceAgentSchedule);
        public const string UpdateServiceAgentManual = nameof(UpdateServiceAgentManual);
        public const string UpdateServiceAgent = nameof(UpdateServiceAgent);

        public const string TimeSyncStats = nameof(TimeSyncStats);
        public const string WindowsTimeServiceConfiguration = nameof(WindowsTimeServiceConfiguration);

        public const string CopyButton = nameof(CopyButton);

        public const string BundledPluginSummary = nameof(BundledPluginSummary);

        public const string AcsServiceApiLogEvent = nameof(AcsServiceApiLogEvent);

        public const string RegistryCanonicalization = nameof(RegistryCanonicalization);

        public const string LicenseSummary = nameof(LicenseSummary);
        public const string LicenseProSummary = nameof(LicenseProSummary);

        public const string Schedule = nameof(Schedule);
        public const string SynchronizeInventory = nameof(SynchronizeInventory);
        /// <summary>
        /// StreamingEvent is a literal whose text is "StreamingAlarm", so the constant's name and
        /// value share only the Streaming part.
        /// </summary>
        public const string StreamingEvent = "StreamingAlarm";

        public const string OpenTelemetryShutdown = nameof(OpenTelemetryShutdown);

        public const string HandledWeakCertificate = nameof(HandledWeakCertificate);

        /// <summary>
        /// Of the five AcsComponent names, UninstallRetiredAcsComponent puts the component word
        /// last, so matching on an "AcsComponent" prefix would not catch it.
        /// </summary>
        public const string AcsComponentCommandExecution = nameof(AcsComponentCommandExecution);
        public const string AcsComponentContentVerification = nameof(AcsComponentContentVerification);
        public const string AcsComponentCertificateCreationFailed = nameof(AcsComponentCertificateCreationFailed);
        public const string AcsComponentServiceApiConfigurationViolation = nameof(AcsComponentServiceApiConfigurationViolation);
        public const string UninstallRetiredAcsComponent = nameof(UninstallRetiredAcsComponent);

        public const string ComponentCommandsLoadFailed = nameof(ComponentCommandsLoadFailed);

        public const string AnalyticscgConfiguration = nameof(AnalyticscgConfiguration);

        public const string HttpsCertificateValidationSettings = nameof(HttpsCertificateValidationSettings);

        /// <summary>
        /// The dotted source texts are literals because nameof keeps only the last segment:
        /// nameof(AppDomain.CurrentDomain.UnhandledException) would give just "UnhandledException".
        /// </summary>
        public const string UnhandledExceptionSource = "AppDomain.CurrentDomain.UnhandledException";
        public const string CrashOnFaultedExceptionSource = "Task.CrashOnFaulted";
        public const string WindowsClientApiExceptionSource = "WindowsClientApiExceptionConverter.Convert";

        /// <summary>
        /// Registry, Certificate, Remove, Export and Create each evaluate to their single-word
        /// identifier.
        /// </summary>
        public const string Registry = nameof(Registry);
        public const string Certificate = nameof(Certificate);
        public const string Remove = nameof(Remove);
        public const string Export = nameof(Export);
        public const string Create = nameof(Create);

        public const string OnboardingSummary = nameof(OnboardingSummary);

        /// <summary>
        /// EventCategoryNoRetentionTime extends EventCategory, so the two values share a prefix but
        /// are not equal.
        /// </summary>
        public const string EventCategory = nameof(EventCategory);
        public const string EventCategoryNoRetentionTime = nameof(EventCategoryNoRetentionTime);

        public const string ResourceUsage = nameof(ResourceUsage);

        public const string SequenceCleanup = nameof(SequenceCleanup);
        public const string RecordingFileCleanup = nameof(RecordingFileCleanup);

        public const string ConfigureProxy = nameof(ConfigureProxy);
        public const string PostAccessToken = nameof(PostAccessToken);

        public const string PostProxyTarget = nameof(PostProxyTarget);
        public const string DeleteProxyTarget = nameof(DeleteProxyTarget);

        public const string GetLongPoll = nameof(GetLongPoll);

        /// <summary>
        /// ErrorRecievedFromProxyProcess keeps its spelling in the value, so any rename of this
        /// identifier changes the string as well.
        /// </summary>
        public const string ErrorRecievedFromProxyProcess = nameof(ErrorRecievedFromProxyProcess);
        public const string ProxyProcessExit = nameof(ProxyProcessExit);
        public const string ProxyProcessStart = nameof(ProxyProcessStart);
        public const string ProxyProcessBeginOutput = nameof(ProxyProcessBeginOutput);

        public const string PublishCustomNotification = nameof(PublishCustomNotification);
        public const string PublishIntercomNotification = nameof(PublishIntercomNotification);

        public const string ServerCertificate = nameof(ServerCertificate);

        public const string SetConfigurationAdvancedSelectExample = nameof(SetConfigurationAdvancedSelectExample);

        public const string MethodCallStatistics = nameof(MethodCallStatistics);

        public const string UsbDeviceUsage = nameof(UsbDeviceUsage);

        public const string RecordingMethod = nameof(RecordingMethod);

        public const string AdvancedServerSettingsChanged = nameof(AdvancedServerSettingsChanged);

        /// <summary>
        /// A constant added below follows the same rule: written with nameof, its value is its
        /// identifier, and written as a literal, the value may differ from the name.
        /// </summary>
        public const string LiveStreaming = nameof(LiveStreaming);
    }
}
