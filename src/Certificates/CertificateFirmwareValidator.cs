/*
 * Decides from a device's product type and firmware version string whether the device supports the
 * certificate API and HTTPS. HTTPS support first requires certificate API support. Devices on the
 * old firmware numbering must then meet a camera firmware floor, which depends on whether TLS 1.1
 * is enabled in the server admin settings. That setting is read once per validator instance and
 * cached. Empty version strings pass the API check, and versions that SoftwareVersion reports as
 * invalid pass every floor.
 */
using System.Globalization;
using System.Security.Cryptography.X509Certificates;
using CA.Core.ApplicationSettings;
using CA.Core.Firmware;
using Telvonex.Core.Logging;
using CA.Core.RegistryAccess;
using WindowsClientApi.DeviceHandling.Devices;

namespace CA.Core.Certificates;

public sealed class CertificateFirmwareValidator : ICertificateFirmwareValidator
{
    private static readonly SoftwareVersion CertificateMinimumCameraFirmware = new SoftwareVersion("5", "50", null, null, char.MinValue.ToString(CultureInfo.InvariantCulture));
    private static readonly SoftwareVersion CertificateMinimumDoorControllerFirmware = new SoftwareVersion("1", "25", null, null, char.MinValue.ToString(CultureInfo.InvariantCulture));

    private static readonly SoftwareVersion HttpsMinimumCameraFirmware = new SoftwareVersion("5", "70", null, null, char.MinValue.ToString(CultureInfo.InvariantCulture));

    private static readonly SoftwareVersion Tls12MinimumCameraFirmware = new SoftwareVersion("6", "10", null, null, char.MinValue.ToString(CultureInfo.InvariantCulture));

    private readonly IServerAdminSettings settings;
    /// <summary>
    /// Lazy, so the settings are read only on the first HTTPS check that needs the camera floor,
    /// and the result is reused after that.
    /// </summary>
    private readonly Lazy<bool> isTls11Enabled;

    public CertificateFirmwareValidator(IServerAdminSettings settings)
    {
        this.settings = settings;
        isTls11Enabled = new(GetIsTls11EnabledRegistrySettings);
    }

    public static bool SupportsNewApi(string firmwareVersion, ProductType productType)
    {
        if (string.IsNullOrEmpty(firmwareVersion))
        {
            return true;
        }

        // With old numbering, only the camera floor applies, whatever the product. With new
        // numbering, only door controllers have a floor, and every other product passes.
        if (!FirmwareValidator.IsNewFirmwareNumbering(productType))
        {
            return IsCertificateCompatibleCameraFirmware(firmwareVersion);
        }

        return productType != ProductType.DoorController || IsCertificateCompatibleDoorControllerFirmware(firmwareVersion);
    }

    public bool SupportsHttps(string firmwareVersion, ProductType productType)
    {
        if (productType == ProductType.ThermalSensor)
        {
            return false;
        }

        if (!SupportsNewApi(firmwareVersion, productType))
        {
            return false;
        }

        // New-numbering devices need nothing beyond the API check, while old-numbering devices
        // must also meet the camera HTTPS floor.
        return FirmwareValidator.IsNewFirmwareNumbering(productType) || IsHttpsCompatibleCameraFirmware(firmwareVersion);
    }

    private static bool IsCertificateCompatibleCameraFirmware(string firmwareVersion)
    {
        var version = new SoftwareVersion(firmwareVersion);
        return !version.IsVersionValid || version >= CertificateMinimumCameraFirmware;
    }

    private static bool IsCertificateCompatibleDoorControllerFirmware(string firmwareVersion)
    {
        var version = new SoftwareVersion(firmwareVersion);
        return !version.IsVersionValid || version >= CertificateMinimumDoorControllerFirmware;
    }

    private bool IsHttpsCompatibleCameraFirmware(string firmwareVersion)
    {
        var version = new SoftwareVersion(firmwareVersion);
        // With TLS 1.1 enabled the floor is version 5.70; otherwise it is 6.10.
        var requiredVersion = isTls11Enabled.Value ? HttpsMinimumCameraFirmware : Tls12MinimumCameraFirmware;
        return !version.IsVersionValid || version >= requiredVersion;
    }

    private bool GetIsTls11EnabledRegistrySettings()
    {
        try
        {
            // TLS 1.1 counts as enabled unless the enabled setting is exactly false or the
            // disabled-by-default setting is exactly true.
            var isEnabled = settings.GetIsTls11Enabled() != false && settings.GetIsTls11DisabledByDefault() != true;
            Log.Debug($"TLS 1.1 enabled: {isEnabled}");
            return isEnabled;
        }
        catch (InvalidRegistryValueException)
        {
            // A failed read selects the stricter 6.10 camera floor.
            Log.Warn("Error when reading TLS 1.1 setting from registry. Assuming TLS 1.1 is disabled.");
            return false;
        }
    }
}
