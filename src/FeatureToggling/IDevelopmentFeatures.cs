using System.Collections.Generic;

namespace CA.Core.FeatureToggling;

/// <summary>
/// The development feature toggles of <see cref="DevelopmentFeatures"/> as an injectable service.
/// </summary>
public interface IDevelopmentFeatures
{
    bool SingleInstance { get; }

    bool AccWsDev { get; }

    bool DisableWebSecurity { get; }

    bool SendAlarmsOnStreamingError { get; }

    bool EnableAsf { get; }

    bool BypassAnalyticscg { get; }

    bool CACertificatePinning { get; }

    bool AllowEditCameraConnectionConfiguration { get; }

    bool SendDetailedWindowsClientApiCallTelemetry { get; }

    bool AllowComponentInstallationWithPartialValidation { get; }

    bool SendInstalledDevicesEvents { get; }

    bool DisableComponentSignatureValidation { get; }

    bool RouteViaApiGateway { get; }

    bool EnableAllowInternetAccessCheckBox { get; }

    bool SRAv2EnableLocal { get; }

    bool SdCardStorage { get; }

    bool AllowAoaOnMultiSensorCameras { get; }

    bool AllowOnvifMediaVersion20 { get; }

    bool EnableSecureVault { get; }

    bool AllowLoopbackOnvifDevice { get; }

    bool EnableComponentManagerIntegration { get; }

    bool EnableEventCategoryAccessPermission { get; }

    bool MicrosoftAuthentication { get; }

    bool EnableClientCommandsApi { get; }

    bool Cameron { get; }

    bool GetFromName(string name);

    /// <summary>
    /// The toggles of this product whose value differs from their default, by name.
    /// </summary>
    IReadOnlyDictionary<string, string?> GetChanged();
}
