/*
 * Holds string constants for telemetry; AddViewFrame uses ViewFrame as an entity label. Most are
 * written with nameof, so the value equals the constant's own name, and renaming such a constant
 * changes the string sent. Several instead carry an explicit literal that differs from the name.
 * As public const members, their values are copied into referencing assemblies at compile time, so
 * those assemblies see a changed value only after they are rebuilt.
 */
namespace CA.Core.Telemetring
{
    /// <summary>
    /// Every member is a const string, so any of them can serve as a switch case label or an
    /// attribute argument.
    /// </summary>
    public static class TelemetryConstants
    {
        /// <summary>
        /// Values from here follow the nameof pattern; the first explicit literal in the class is
        /// StreamMaintenanceInActive.
        /// </summary>
        public const string LanguageChange = nameof(LanguageChange);
        public const string TabMove = nameof(TabMove);
        public const string TabAdd = nameof(TabAdd);
        public const string TabRemove = nameof(TabRemove);
        public const string TabOpen = nameof(TabOpen);
        public const string ViewPage = nameof(ViewPage);

        #region UnionTelemetryEntity

        /// <summary>
        /// Server connection states; each value equals its name.
        /// </summary>
        public const string ServerConnected = nameof(ServerConnected);
        public const string ServerDisconnected = nameof(ServerDisconnected);
        public const string ServerConnectionFailed = nameof(ServerConnectionFailed);
        public const string ServerReconnecting = nameof(ServerReconnecting);

        #endregion UnionTelemetryEntity

        #region HttpsEntities

        /// <summary>
        /// Certificate and HTTPS labels; each value equals its name, so renaming DotxEnable or any
        /// sibling changes what is sent.
        /// </summary>
        public const string CertificateAuthorityImport = nameof(CertificateAuthorityImport);
        public const string CertificateAuthorityGenerate = nameof(CertificateAuthorityGenerate);
        public const string DotxEnable = nameof(DotxEnable);
        public const string HttpsEnableAdmCert = nameof(HttpsEnableAdmCert);
        public const string HttpsEnableUserCert = nameof(HttpsEnableUserCert);

        #endregion HttpsEntities

        /// <summary>
        /// Values made with nameof cannot collide with each other, because the compiler forbids
        /// duplicate names. Explicit literals such as "Folder" have no such guarantee.
        /// </summary>
        public const string TelemetryEnable = nameof(TelemetryEnable);
        public const string TelemetryDisable = nameof(TelemetryDisable);
        public const string TelemetryOverflow = nameof(TelemetryOverflow);
        public const string ProgramStart = nameof(ProgramStart);
        public const string ProgramStop = nameof(ProgramStop);
        public const string ResourceMonitorAverageReadings= nameof(ResourceMonitorAverageReadings);
        public const string ResourceMonitorDisabled = nameof(ResourceMonitorDisabled);
        public const string ThemeSelected = nameof(ThemeSelected);
        public const string UserLogOn = nameof(UserLogOn);
        public const string UserLogOff = nameof(UserLogOff);
        public const string ClientLogOn = nameof(ClientLogOn);
        public const string ClientLogOff = nameof(ClientLogOff);
        public const string HelpOpen = nameof(HelpOpen);
        public const string DeviceInstalled = nameof(DeviceInstalled);
        public const string DeviceAdd = nameof(DeviceAdd);
        public const string DeviceRemove = nameof(DeviceRemove);
        public const string DeviceStartStreaming = nameof(DeviceStartStreaming);
        public const string StreamingState = nameof(StreamingState);
        public const string DeviceMediaStreamException = nameof(DeviceMediaStreamException);
        public const string DeviceMissingDecoder = nameof(DeviceMissingDecoder);
        public const string DeviceStreamFailOverRemoteControl = nameof(DeviceStreamFailOverRemoteControl);
        public const string DeviceNotFound = nameof(DeviceNotFound);
        public const string DeviceDisabled = nameof(DeviceDisabled);
        public const string DeviceRemoved = nameof(DeviceRemoved);
        public const string DeviceNoAccess = nameof(DeviceNoAccess);
        public const string StreamAudioHardwareMissingOrUnsupported = nameof(StreamAudioHardwareMissingOrUnsupported);
        public const string StreamStopReconnect = nameof(StreamStopReconnect);
        public const string StreamStartReconnect = nameof(StreamStartReconnect);
        public const string StreamCloseStream = nameof(StreamCloseStream);
        public const string StreamStreamingException = nameof(StreamStreamingException);
        public const string StreamMediaEnd = nameof(StreamMediaEnd);
        public const string StreamGraphError = nameof(StreamGraphError);
        public const string StreamServerRemoved = nameof(StreamServerRemoved);
        public const string StreamServerAdded = nameof(StreamServerAdded);
        public const string StreamNetworkStateChanged = nameof(StreamNetworkStateChanged);
        public const string StreamClientPropertyChanged = nameof(StreamClientPropertyChanged);
        public const string StreamBufferingChanged = nameof(StreamBufferingChanged);
        public const string StreamLicenseStatusChanged = nameof(StreamLicenseStatusChanged);
        public const string StreamMaintenanceActive = nameof(StreamMaintenanceActive);
        /// <summary>
        /// The value differs from the name in the case of one letter ("Inactive" versus
        /// "InActive"), so a case-sensitive comparison must use the constant rather than its name.
        /// </summary>
        public const string StreamMaintenanceInActive = "StreamMaintenanceInactive";
        public const string StreamCloseStreamInternal = nameof(StreamCloseStreamInternal);
        public const string StreamSourceFilterReconnectionFailed = nameof(StreamSourceFilterReconnectionFailed);
        public const string StreamReinitializationFailed = nameof(StreamReinitializationFailed);
        public const string StreamReconnect = nameof(StreamReconnect);
        public const string ClientDeviceAdd = nameof(ClientDeviceAdd);
        public const string ClientCameraAdd = nameof(ClientCameraAdd);
        public const string DatabaseBackupValidationFail = nameof(DatabaseBackupValidationFail);
        public const string PlaybackShowing = nameof(PlaybackShowing);
        public const string LiveViewShowing = nameof(LiveViewShowing);
        public const string InstantReplayOpened = nameof(InstantReplayOpened);
        public const string InstantReplayClosed = nameof(InstantReplayClosed);
        public const string FirmwareInstallation = nameof(FirmwareInstallation);
        public const string InstallationVerifierStarted = nameof(InstallationVerifierStarted);
        public const string InstallationVerifierFailedStartUp = nameof(InstallationVerifierFailedStartUp);
        public const string InstallationVerifierFinished = nameof(InstallationVerifierFinished);
        public const string SystemSetup = nameof(SystemSetup);
        public const string SystemDisk = nameof(SystemDisk);
        public const string Monitor = nameof(Monitor);
        public const string MonitorScreen = nameof(MonitorScreen);
        public const string VideoController = nameof(VideoController);
        public const string MemoryModule = nameof(MemoryModule);
        /// <summary>
        /// ViewFrame is the label that AddViewFrame puts on its UI-category entities.
        /// </summary>
        public const string ViewFrame = nameof(ViewFrame);
        /// <summary>
        /// The values from here through ViewFrameWebpage are bare literals without the ViewFrame or
        /// ViewFrameType prefix, so only the suffix is sent. For example, ViewFrameTypeCamera sends
        /// "Camera".
        /// </summary>
        public const string ViewFrameFolder = "Folder";
        public const string ViewFrameTypeAuxDevice = "AuxDevice";
        public const string ViewFrameTypeCamera = "Camera";
        public const string ViewFrameTypeSequence = "Sequence";
        public const string ViewFrameTypeGrid = "Grid";
        public const string ViewFrameTypeMap = "Map";
        public const string ViewFrameTypeHotspot = "Hotspot";
        public const string ViewFrameWebpage = "Webpage";
        /// <summary>
        /// The Reason constants drop their prefix in the value: ReasonAviCouldNotStart sends
        /// "AviCouldNotStart".
        /// </summary>
        public const string ReasonAviServiceUnknownError = "AviServiceUnknownError";
        public const string ReasonAviCouldNotStart = "AviCouldNotStart";
        public const string ReasonCanceledBeforeStarted = "CanceledBeforeStarted";
        /// <summary>
        /// ExceptionsThrown and the remote-access pair return to the nameof pattern.
        /// </summary>
        public const string ExceptionsThrown = nameof(ExceptionsThrown);
        public const string SecureRemoteAccessEnable = nameof(SecureRemoteAccessEnable);
        public const string SecureRemoteAccessDisable = nameof(SecureRemoteAccessDisable);
        /// <summary>
        /// The value is "UserFeedback", not the constant's name.
        /// </summary>
        public const string Feedback = "UserFeedback";
        public const string ExportClip = nameof(ExportClip);
        public const string DeviceSettingsApply = nameof(DeviceSettingsApply);
        /// <summary>
        /// DeviceSettingsRetry sends "RetrySetParameters", which shares no wording with the
        /// constant name.
        /// </summary>
        public const string DeviceSettingsRetry = "RetrySetParameters";
        public const string AssignIPAddressApply = nameof(AssignIPAddressApply);
        public const string AssignIPAddressReply = nameof(AssignIPAddressReply);
        /// <summary>
        /// The warranty values drop the Warranty prefix and send only "Obtain" and "ApiServer".
        /// </summary>
        public const string WarrantyObtain = "Obtain";
        public const string WarrantyApiServer = "ApiServer";
        /// <summary>
        /// These SetConfiguration values equal their names again.
        /// </summary>
        public const string SetConfigurationShowWindow = nameof(SetConfigurationShowWindow);
        public const string SetConfigurationSelectExample = nameof(SetConfigurationSelectExample);
        public const string SetConfigurationSend = nameof(SetConfigurationSend);
    }
}
