using System.Collections.Generic;
using System.Linq;
using CA.Core.ApplicationSettings;

namespace CA.Core.FeatureToggling.Private;

internal class DevelopmentFeaturesImpl : IDevelopmentFeatures
{
    private readonly IProductInformation _productInformation;

    public DevelopmentFeaturesImpl(IProductInformation productInformation)
    {
        _productInformation = productInformation;
    }

    public bool SingleInstance => Private.DevelopmentFeatures.SingleInstance;
    public bool AccWsDev => Private.DevelopmentFeatures.AccWsDev;
    public bool DisableWebSecurity => Private.DevelopmentFeatures.DisableWebSecurity;
    public bool SendAlarmsOnStreamingError => Private.DevelopmentFeatures.SendAlarmsOnStreamingError;
    public bool EnableAsf => Private.DevelopmentFeatures.EnableAsf;
    public bool BypassAnalyticscg => Private.DevelopmentFeatures.BypassAnalyticscg;
    public bool CACertificatePinning => Private.DevelopmentFeatures.CACertificatePinning;
    public bool AllowEditCameraConnectionConfiguration => Private.DevelopmentFeatures.AllowEditCameraConnectionConfiguration;
    public bool SendDetailedWindowsClientApiCallTelemetry => Private.DevelopmentFeatures.SendDetailedWindowsClientApiCallTelemetry;
    public bool AllowComponentInstallationWithPartialValidation => Private.DevelopmentFeatures.AllowComponentInstallationWithPartialValidation;
    public bool SendInstalledDevicesEvents => Private.DevelopmentFeatures.SendInstalledDevicesEvents;
    public bool DisableComponentSignatureValidation => Private.DevelopmentFeatures.DisableComponentSignatureValidation;
    public bool RouteViaApiGateway => Private.DevelopmentFeatures.RouteViaApiGateway;
    public bool EnableAllowInternetAccessCheckBox => Private.DevelopmentFeatures.EnableAllowInternetAccessCheckBox;
    public bool SRAv2EnableLocal => Private.DevelopmentFeatures.SRAv2EnableLocal;
    public bool SdCardStorage => Private.DevelopmentFeatures.SdCardStorage;
    public bool AllowAoaOnMultiSensorCameras => Private.DevelopmentFeatures.AllowAoaOnMultiSensorCameras;
    public bool AllowOnvifMediaVersion20 => Private.DevelopmentFeatures.AllowOnvifMediaVersion20;
    public bool EnableSecureVault => Private.DevelopmentFeatures.EnableSecureVault;
    public bool AllowLoopbackOnvifDevice => Private.DevelopmentFeatures.AllowLoopbackOnvifDevice;
    public bool EnableComponentManagerIntegration => Private.DevelopmentFeatures.EnableComponentManagerIntegration;
    public bool EnableEventCategoryAccessPermission => Private.DevelopmentFeatures.EnableEventCategoryAccessPermission;
    public bool MicrosoftAuthentication => Private.DevelopmentFeatures.MicrosoftAuthentication;
    public bool EnableClientCommandsApi => Private.DevelopmentFeatures.EnableClientCommandsApi;
    public bool Cameron => Private.DevelopmentFeatures.Cameron;

    public bool GetFromName(string name) => DevelopmentFeaturesHelper.Get(name);

    public IReadOnlyDictionary<string, string?> GetChanged() => DevelopmentFeaturesHelper.GetChanged(_productInformation.TelvonexProductType)
                                                                                         .ToDictionary(p => p.Name,
                                                                                                       p => p.GetValue(null)?.ToString());
}
