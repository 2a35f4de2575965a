/*
 * Exposes the static development feature flags through the IDevelopmentFeatures interface, with
 * each property forwarding to the matching DevelopmentFeatures member. GetFromName resolves any
 * feature by name through the helper. GetChanged reports, for the product type given by
 * IProductInformation, the features whose current values differ from their declared defaults.
 */
using System.Collections.Generic;
using System.Linq;
using CA.Core.ApplicationSettings;

namespace CA.Core.FeatureToggling.Private;

internal class DevelopmentFeaturesImpl : IDevelopmentFeatures
{
    /// <summary>
    /// Only GetChanged uses this, to choose the product type whose features are reported.
    /// </summary>
    private readonly IProductInformation _productInformation;

    public DevelopmentFeaturesImpl(IProductInformation productInformation)
    {
        _productInformation = productInformation;
    }

    /// <summary>
    /// Nothing is cached here; every access reads the static member again.
    /// </summary>
    public bool SingleInstance => DevelopmentFeatures.SingleInstance;
    public bool AccWsDev => DevelopmentFeatures.AccWsDev;
    public bool DisableWebSecurity => DevelopmentFeatures.DisableWebSecurity;
    public bool SendAlarmsOnStreamingError => DevelopmentFeatures.SendAlarmsOnStreamingError;
    public bool EnableAsf => DevelopmentFeatures.EnableAsf;
    public bool BypassAnalyticscg => DevelopmentFeatures.BypassAnalyticscg;
    public bool CACertificatePinning => DevelopmentFeatures.CACertificatePinning;
    public bool AllowEditCameraConnectionConfiguration => DevelopmentFeatures.AllowEditCameraConnectionConfiguration;
    public bool SendDetailedWindowsClientApiCallTelemetry => DevelopmentFeatures.SendDetailedWindowsClientApiCallTelemetry;
    public bool AllowComponentInstallationWithPartialValidation => DevelopmentFeatures.AllowComponentInstallationWithPartialValidation;
    public bool SendInstalledDevicesEvents => DevelopmentFeatures.SendInstalledDevicesEvents;
    public bool DisableComponentSignatureValidation => DevelopmentFeatures.DisableComponentSignatureValidation;
    public bool RouteViaApiGateway => DevelopmentFeatures.RouteViaApiGateway;
    public bool EnableAllowInternetAccessCheckBox => DevelopmentFeatures.EnableAllowInternetAccessCheckBox;
    public bool SRAv2EnableLocal => DevelopmentFeatures.SRAv2EnableLocal;
    public bool SdCardStorage => DevelopmentFeatures.SdCardStorage;
    public bool AllowAoaOnMultiSensorCameras => DevelopmentFeatures.AllowAoaOnMultiSensorCameras;
    public bool AllowOnvifMediaVersion20 => DevelopmentFeatures.AllowOnvifMediaVersion20;
    public bool EnableSecureVault => DevelopmentFeatures.EnableSecureVault;
    public bool AllowLoopbackOnvifDevice => DevelopmentFeatures.AllowLoopbackOnvifDevice;
    public bool EnableComponentManagerIntegration => DevelopmentFeatures.EnableComponentManagerIntegration;
    public bool EnableEventCategoryAccessPermission => DevelopmentFeatures.EnableEventCategoryAccessPermission;
    public bool MicrosoftAuthentication => DevelopmentFeatures.MicrosoftAuthentication;
    public bool EnableClientCommandsApi => DevelopmentFeatures.EnableClientCommandsApi;
    public bool Cameron => DevelopmentFeatures.Cameron;

    /// <summary>
    /// The name is passed as the member name, so any string is accepted. An unknown name reads its
    /// switch with false as the fallback, and a blank name returns false.
    /// </summary>
    public bool GetFromName(string name) => DevelopmentFeaturesHelper.Get(name);

    /// <summary>
    /// Keys are property names, and values are the current values' ToString, for example "True" or
    /// "False". A getter that returns null gives a null value.
    /// </summary>
    public IReadOnlyDictionary<string, string?> GetChanged() => DevelopmentFeaturesHelper.GetChanged(_productInformation.TelvonexProductType)
                                                                                         .ToDictionary(p => p.Name,
                                                                                                       p => p.GetValue(null)?.ToString());
}
