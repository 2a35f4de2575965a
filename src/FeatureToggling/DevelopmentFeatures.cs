/*
 * Declares the development feature toggles as static bool properties, each tagged with a
 * DevelopmentFeature attribute that holds a description, an optional explicit default and the
 * product types it is declared for. Every getter calls DevelopmentFeaturesHelper.Get with its own
 * name on each access. This class holds no state and caches nothing, so the caller sees whatever
 * the helper returns at that moment. The properties are independent of each other: where one
 * description refers to another toggle, the code that reads both works out how they combine.
 */
using CA.Core.FeatureToggling.Private;

namespace CA.Core.FeatureToggling
{
    /// <summary>
    /// Development features that are toggled on and off via configuration (feature.config/ACS Feature Toolbox)
    /// All features should have default values that can be overridden by IFeatureToggleService.
    /// </summary>
    public static class DevelopmentFeatures
    {
        /// <summary>
        /// Each getter passes nameof of its own property to DevelopmentFeaturesHelper.Get, so the
        /// property name is the configuration key. Renaming a property changes its key and detaches
        /// existing settings. A copied line must also get its own name inside nameof. The optional
        /// bool after the description states the default explicitly, and the TelvonexProductType
        /// arguments list the products the toggle is declared for.
        /// </summary>
        [DevelopmentFeature("Discover Telvonex cameras as Onvif devices", TelvonexProductType.Server)]
        public static bool DiscoverTelvonexOnvifCameras { get { return DevelopmentFeaturesHelper.Get(nameof(DiscoverTelvonexOnvifCameras)); } }

        /// <summary>
        /// Declares true as its default and lists only the client product, making it one of the
        /// toggles that starts on.
        /// </summary>
        [DevelopmentFeature("Force only one instance of the client per user", true, TelvonexProductType.Client)]
        public static bool SingleInstance { get { return DevelopmentFeaturesHelper.Get(nameof(SingleInstance)); } }

        /// <summary>
        /// Gives no default of its own and lists both client and server, so both products read the
        /// single AccWsDev key; the space inside nameof (AccWsDev) does not alter that key.
        /// </summary>
        [DevelopmentFeature("Use the development servers for ACC WS", TelvonexProductType.Client, TelvonexProductType.Server)]
        public static bool AccWsDev { get { return DevelopmentFeaturesHelper.Get(nameof (AccWsDev)); } }

        /// <summary>
        /// No explicit default; client and server share this one key name.
        /// </summary>
        [DevelopmentFeature("Send telemetry information such as computer name and Windows user name to Azure", TelvonexProductType.Client, TelvonexProductType.Server)]
        public static bool SendUserTelemetry { get { return DevelopmentFeaturesHelper.Get(nameof(SendUserTelemetry)); } }

        /// <summary>
        /// Also shared by client and server without an explicit default; the key is
        /// UseDefaultStackTraces.
        /// </summary>
        [DevelopmentFeature("Enables default stack traces for exception logging, otherwise stack traces are cleaned up", TelvonexProductType.Client, TelvonexProductType.Server)]
        public static bool UseDefaultStackTraces { get { return DevelopmentFeaturesHelper.Get(nameof(UseDefaultStackTraces)); } }

        /// <summary>
        /// Client only, with no explicit default; the configuration key is DisableWebSecurity,
        /// taken from the property name rather than from the description text.
        /// </summary>
        [DevelopmentFeature("Enables a debugging port for web pages.", TelvonexProductType.Client)]
        public static bool DisableWebSecurity { get { return DevelopmentFeaturesHelper.Get(nameof(DisableWebSecurity)); } }

        /// <summary>
        /// Server only, and leaves its default to the attribute because no bool is given.
        /// </summary>
        [DevelopmentFeature("Enables server side windows client API Https endpoints.", TelvonexProductType.Server)]
        public static bool WindowsClientApiHttpsEndpoints { get { return DevelopmentFeaturesHelper.Get(nameof(WindowsClientApiHttpsEndpoints)); } }

        /// <summary>
        /// Server only with no explicit default; per its description, this toggle governs the
        /// default choice when Onvif media profiles are set up.
        /// </summary>
        [DevelopmentFeature("Reuses existing Onvif media profiles by default", TelvonexProductType.Server)]
        public static bool ReuseExistingOnvifMediaProfile { get { return DevelopmentFeaturesHelper.Get(nameof(ReuseExistingOnvifMediaProfile)); } }

        /// <summary>
        /// Client only, no explicit default; it is read independently of IncludeJsonOnExport below,
        /// so each export option has its own key.
        /// </summary>
        [DevelopmentFeature("Include metadata when exporting to mkv", TelvonexProductType.Client)]
        public static bool IncludeMetadataOnExport { get { return DevelopmentFeaturesHelper.Get(nameof(IncludeMetadataOnExport)); } }

        /// <summary>
        /// A separate client-only key from IncludeMetadataOnExport; nothing here ties the two
        /// together, so enabling one leaves the other at its own value.
        /// </summary>
        [DevelopmentFeature("Enables the option to include json with metadata when exporting", TelvonexProductType.Client)]
        public static bool IncludeJsonOnExport { get { return DevelopmentFeaturesHelper.Get(nameof(IncludeJsonOnExport)); } }

        /// <summary>
        /// Declared for the server alone, with its default left to the attribute.
        /// </summary>
        [DevelopmentFeature("Enables sending alarms on streaming media exceptions", TelvonexProductType.Server)]
        public static bool SendAlarmsOnStreamingError { get { return DevelopmentFeaturesHelper.Get(nameof(SendAlarmsOnStreamingError)); } }

        /// <summary>
        /// Explicit default true, declared for server and client; the key is the literal name ACSP.
        /// </summary>
        [DevelopmentFeature("Common toggle for ACS Pro features.", true, TelvonexProductType.Server, TelvonexProductType.Client)]
        public static bool ACSP { get { return DevelopmentFeaturesHelper.Get(nameof(ACSP)); } }

        /// <summary>
        /// Explicit default false, shared by server and client; with the bool present, the off
        /// state is written in the attribute rather than left implicit.
        /// </summary>
        [DevelopmentFeature("Toggles the stage environment for connected cloud services.", false, TelvonexProductType.Server, TelvonexProductType.Client)]
        public static bool CloudStaging { get { return DevelopmentFeaturesHelper.Get(nameof(CloudStaging)); } }

        /// <summary>
        /// Client only, with an explicit default of true, so ASF export is declared on by default.
        /// </summary>
        [DevelopmentFeature("Enables exporting using the ASF format.", true, TelvonexProductType.Client)]
        public static bool EnableAsf { get { return DevelopmentFeaturesHelper.Get(nameof(EnableAsf)); } }

        /// <summary>
        /// Explicit default true for the client; SRAv2ForceTurn and SRAv2EnableLocal below read
        /// their own keys and never consult this one.
        /// </summary>
        [DevelopmentFeature("Enables Secure Remote Access v2.", true, TelvonexProductType.Client)]
        public static bool SRAv2 { get { return DevelopmentFeaturesHelper.Get(nameof(SRAv2)); } }

        /// <summary>
        /// Explicit default false; it is read independently of SRAv2, so any dependency between the
        /// two lies in the calling code.
        /// </summary>
        [DevelopmentFeature("Forces Secure Remote Access v2 to utilize TURN-server relaying.", false, TelvonexProductType.Client)]
        public static bool SRAv2ForceTurn { get { return DevelopmentFeaturesHelper.Get(nameof(SRAv2ForceTurn)); } }

        /// <summary>
        /// Also explicitly false and client only, and likewise independent of the SRAv2 key.
        /// </summary>
        [DevelopmentFeature("Stops filtering of local Secure Remote Access v2 servers.", false, TelvonexProductType.Client)]
        public static bool SRAv2EnableLocal { get { return DevelopmentFeaturesHelper.Get(nameof(SRAv2EnableLocal)); } }

        /// <summary>
        /// Explicit default true, declared for the server only, so the web client composition
        /// features are declared on unless overridden.
        /// </summary>
        [DevelopmentFeature("Enables features related to the web client composition", true, TelvonexProductType.Server)]
        public static bool VmsWebClientComposition { get { return DevelopmentFeaturesHelper.Get(nameof(VmsWebClientComposition)); } }

        /// <summary>
        /// No explicit default, and it lists three product types, so the same key is declared for
        /// client, server and ServiceControl.
        /// </summary>
        [DevelopmentFeature("Changes certificate pinning to pin the CA certificate instead of the leaf certificate.", TelvonexProductType.Client, TelvonexProductType.Server, TelvonexProductType.ServiceControl)]
        public static bool CACertificatePinning { get { return DevelopmentFeaturesHelper.Get(nameof(CACertificatePinning)); } }

        /// <summary>
        /// Client only, with the default left to the attribute.
        /// </summary>
        [DevelopmentFeature("Ignore license splash warnings that appear before the system becomes unlicensed.", TelvonexProductType.Client)]
        public static bool IgnoreLicenseWarnings { get { return DevelopmentFeaturesHelper.Get(nameof(IgnoreLicenseWarnings)); } }

        /// <summary>
        /// Declared for client, server and ServiceControl without an explicit default; see
        /// ForceOnline for how the two combine.
        /// </summary>
        [DevelopmentFeature("Force the InternetAvailabilityService to always return offline.", TelvonexProductType.Client, TelvonexProductType.Server, TelvonexProductType.ServiceControl)]
        public static bool ForceOffline { get { return DevelopmentFeaturesHelper.Get(nameof(ForceOffline)); } }

        /// <summary>
        /// The getter reads only its own key and never consults ForceOffline, so the code that
        /// reads both properties must apply the precedence the description states.
        /// </summary>
        [DevelopmentFeature("Force the InternetAvailabilityService to always return online. ForceOnline has higher priority than ForceOffline", TelvonexProductType.Client, TelvonexProductType.Server, TelvonexProductType.ServiceControl)]
        public static bool ForceOnline { get { return DevelopmentFeaturesHelper.Get(nameof(ForceOnline)); } }

        /// <summary>
        /// Server only, with the default left to the attribute, as with the next two server
        /// toggles.
        /// </summary>
        [DevelopmentFeature("Bypasses the check for the analyticscg component to be running during camera installation.", TelvonexProductType.Server)]
        public static bool BypassAnalyticscg { get { return DevelopmentFeaturesHelper.Get(nameof(BypassAnalyticscg)); } }

        [DevelopmentFeature("Allows for any hostname to connect to webproxy.", TelvonexProductType.Server)]
        public static bool AnyHostNameForWebProxy { get { return DevelopmentFeaturesHelper.Get(nameof(AnyHostNameForWebProxy)); } }

        /// <summary>
        /// Distinct from DisableComponentSignatureValidation further down: the two are separate
        /// keys with separate settings.
        /// </summary>
        [DevelopmentFeature("Allows installation of components where the component signature cannot be fully validated.", TelvonexProductType.Server)]
        public static bool AllowComponentInstallationWithPartialValidation { get { return DevelopmentFeaturesHelper.Get(nameof(AllowComponentInstallationWithPartialValidation)); } }

        /// <summary>
        /// Server only, no explicit default; the description warns that enabling it produces many
        /// telemetry events.
        /// </summary>
        [DevelopmentFeature("Enables detailed telemetry for WindowsClientApi calls. Will create many events, use with care", TelvonexProductType.Server)]
        public static bool SendDetailedWindowsClientApiCallTelemetry { get { return DevelopmentFeaturesHelper.Get(nameof(SendDetailedWindowsClientApiCallTelemetry)); } }

        /// <summary>
        /// Client only with no explicit default, so the edit camera dialog option is declared only
        /// for the client product.
        /// </summary>
        [DevelopmentFeature("Allow configuration of connection info in edit camera dialog and other devices", TelvonexProductType.Client)]
        public static bool AllowEditCameraConnectionConfiguration { get { return DevelopmentFeaturesHelper.Get(nameof(AllowEditCameraConnectionConfiguration)); } }

        /// <summary>
        /// Explicit default true, for the server only.
        /// </summary>
        [DevelopmentFeature("Enables the API method GetRecordings in the External API", true, TelvonexProductType.Server)]
        public static bool EnableExternalApiGetRecordings { get { return DevelopmentFeaturesHelper.Get(nameof(EnableExternalApiGetRecordings)); } }

        /// <summary>
        /// Server only, with the default left to the attribute.
        /// </summary>
        [DevelopmentFeature("Enables sending events for successfully installed device ids via NATS.", TelvonexProductType.Server)]
        public static bool SendInstalledDevicesEvents { get { return DevelopmentFeaturesHelper.Get(nameof(SendInstalledDevicesEvents)); } }

        /// <summary>
        /// Separate from AllowComponentInstallationWithPartialValidation above; each getter reads
        /// only its own key.
        /// </summary>
        [DevelopmentFeature("Prevent signature validation when installing components", TelvonexProductType.Server)]
        public static bool DisableComponentSignatureValidation { get { return DevelopmentFeaturesHelper.Get(nameof(DisableComponentSignatureValidation)); } }

        /// <summary>
        /// Server only, no explicit default.
        /// </summary>
        [DevelopmentFeature("Enables upgrade for motion detection. E.g. if a device is using VMD, it would be possible to upgrade to AOA if device supports that.", TelvonexProductType.Server)]
        public static bool EnableMotionDetectionUpgrade { get { return DevelopmentFeaturesHelper.Get(nameof(EnableMotionDetectionUpgrade)); } }

        /// <summary>
        /// Client only, no explicit default.
        /// </summary>
        [DevelopmentFeature("Allow custom split views to be sent to a Muscha decoder.", TelvonexProductType.Client)]
        public static bool AllowCustomSplitViews { get { return DevelopmentFeaturesHelper.Get(nameof(AllowCustomSplitViews)); } }

        /// <summary>
        /// Explicit default true for the client; the configuration key is RouteViaApiGateway.
        /// </summary>
        [DevelopmentFeature("Connect Windows Client API TCP and streaming on port 443", true, TelvonexProductType.Client)]
        public static bool RouteViaApiGateway { get { return DevelopmentFeaturesHelper.Get(nameof(RouteViaApiGateway)); } }

        /// <summary>
        /// Explicit default false, server only.
        /// </summary>
        [DevelopmentFeature("Shows the Allow internet access checkbox in server settings.", false, TelvonexProductType.Server)]
        public static bool EnableAllowInternetAccessCheckBox { get { return DevelopmentFeaturesHelper.Get(nameof(EnableAllowInternetAccessCheckBox)); } }

        /// <summary>
        /// Explicit default true, declared for client and server alike, so both products use one
        /// key.
        /// </summary>
        [DevelopmentFeature("Enables white list during deserialization in remoting.", true, TelvonexProductType.Client, TelvonexProductType.Server)]
        public static bool EnableDeserializationWhitelist { get { return DevelopmentFeaturesHelper.Get(nameof(EnableDeserializationWhitelist)); } }

        /// <summary>
        /// Explicit default false, client only.
        /// </summary>
        [DevelopmentFeature("Enables the new schedule user interface.", false, TelvonexProductType.Client)]
        public static bool EnableNewScheduleUI { get { return DevelopmentFeaturesHelper.Get(nameof(EnableNewScheduleUI)); } }

        /// <summary>
        /// Explicit default true for client and server.
        /// </summary>
        [DevelopmentFeature("Enables the new SD card features.", true, TelvonexProductType.Client, TelvonexProductType.Server)]
        public static bool SdCardStorage { get { return DevelopmentFeaturesHelper.Get(nameof(SdCardStorage)); } }

        /// <summary>
        /// From this toggle to the end of the class, every toggle states an explicit default, and
        /// each of those defaults is false.
        /// </summary>
        [DevelopmentFeature("Clears the embedded browser cache when initializing the client.", false, TelvonexProductType.Client)]
        public static bool ClearBrowserCacheOnStartup { get { return DevelopmentFeaturesHelper.Get(nameof(ClearBrowserCacheOnStartup)); } }

        /// <summary>
        /// Explicit default false, for the server.
        /// </summary>
        [DevelopmentFeature("Triggers daily/nightly jobs every hour instead of every day", false, TelvonexProductType.Server)]
        public static bool EnableFrequentDailyJobs { get { return DevelopmentFeaturesHelper.Get(nameof(EnableFrequentDailyJobs)); } }

        [DevelopmentFeature("Allows multi sensor cameras to use Telvonex Object Analytics.", false, TelvonexProductType.Server)]
        public static bool AllowAoaOnMultiSensorCameras { get { return DevelopmentFeaturesHelper.Get(nameof(AllowAoaOnMultiSensorCameras)); } }

        /// <summary>
        /// Server only; using Onvif Media version 20 on devices that support it is declared off by
        /// default.
        /// </summary>
        [DevelopmentFeature("Use Onvif Media version 20 for devices that support it.", false, TelvonexProductType.Server)]
        public static bool AllowOnvifMediaVersion20 { get { return DevelopmentFeaturesHelper.Get(nameof(AllowOnvifMediaVersion20)); } }

        [DevelopmentFeature("Enables the use of the Secure Vault for storing sensitive data such as private keys.", false, TelvonexProductType.Server)]
        public static bool EnableSecureVault { get { return DevelopmentFeaturesHelper.Get(nameof(EnableSecureVault)); } }

        [DevelopmentFeature("Allows connecting to ONVIF devices on loopback addresses (e.g. Profile T Conformance Simulator).", false, TelvonexProductType.Server)]
        public static bool AllowLoopbackOnvifDevice { get { return DevelopmentFeaturesHelper.Get(nameof(AllowLoopbackOnvifDevice)); } }
    
        [DevelopmentFeature("Enable the integration with Component Manager.", false, TelvonexProductType.Server)]
        public static bool EnableComponentManagerIntegration { get { return DevelopmentFeaturesHelper.Get(nameof(EnableComponentManagerIntegration)); } }

        /// <summary>
        /// Declared for server and client, both reading this one key.
        /// </summary>
        [DevelopmentFeature("Enables access permissions on event categories.", false, TelvonexProductType.Server, TelvonexProductType.Client)]
        public static bool EnableEventCategoryAccessPermission { get { return DevelopmentFeaturesHelper.Get(nameof(EnableEventCategoryAccessPermission)); } }

        /// <summary>
        /// The only toggle here declared for client and ServiceControl but not for the server.
        /// </summary>
        [DevelopmentFeature("Enables the Entra ID login button on the choose server page and the authentication tab in the service control.", false, TelvonexProductType.Client, TelvonexProductType.ServiceControl)]
        public static bool MicrosoftAuthentication { get { return DevelopmentFeaturesHelper.Get(nameof(MicrosoftAuthentication)); } }

        [DevelopmentFeature("Exposes the client commands endpoints in the ACS API.", false, TelvonexProductType.Server)]
        public static bool EnableClientCommandsApi { get { return DevelopmentFeaturesHelper.Get(nameof(EnableClientCommandsApi)); } }

        /// <summary>
        /// The key is the literal name Cameron.
        /// </summary>
        [DevelopmentFeature("Enables all functionality related to the Cameron AI Chat component.", false, TelvonexProductType.Server)]
        public static bool Cameron { get { return DevelopmentFeaturesHelper.Get(nameof(Cameron)); } }

        [DevelopmentFeature("Allows insecure GET requests", false, TelvonexProductType.Server)]
        public static bool AllowInsecureGetRequests { get { return DevelopmentFeaturesHelper.Get(nameof(AllowInsecureGetRequests)); } }

        /// <summary>
        /// The only toggle declared for the Setup product type.
        /// </summary>
        [DevelopmentFeature("Copies the logs to a timestamped folder in the temp folder when uninstalling, instead of losing them.", false, TelvonexProductType.Setup)]
        public static bool PreserveLogsOnUninstall { get { return DevelopmentFeaturesHelper.Get(nameof(PreserveLogsOnUninstall)); } }
    }
}
