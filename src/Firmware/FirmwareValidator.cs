/*
 * Decides whether a device's firmware version string is too old to work with, and tells which
 * product types use the newer firmware numbering. The listed camera-like product types share one
 * general minimum, and door stations are judged by their exact model name against their own
 * minimums. All other product types are never treated as obsolete. Missing or unparseable version
 * strings also count as not obsolete, so only a version that parses and compares below its minimum
 * marks a device as obsolete.
 */
using System.Globalization;
using Telvonex.Core.Logging;
using WindowsClientApi.DeviceHandling.Devices;
using static Telvonex.Core.Contracts.Asserter;

namespace CA.Core.Firmware;

public static class FirmwareValidator
{
    /// <summary>
    /// The minimum firmware version for which it is allowed to launch the Device Management Console 
    /// and perform other interactions with the device.
    /// </summary>
    private static readonly SoftwareVersion MinimumFirmwareVersion =
        new SoftwareVersion(
            major: "4",
            minor: "30",
            build: null,
            revision: null,
            infoText: '\0'.ToString(CultureInfo.InvariantCulture));

    /// <summary>
    /// Some devices has lower minimum firmware requirements.
    /// </summary>
    private static readonly SoftwareVersion MinimumFirmwareVersionForA8004AndA8105 = new SoftwareVersion(
        major: "1",
        minor: "65",
        build: "4",
        revision: "1",
        infoText: '\0'.ToString(CultureInfo.InvariantCulture));

    /// <summary>
    /// Some devices has lower minimum firmware requirements.
    /// </summary>
    private static readonly SoftwareVersion MinimumFirmwareVersionForA8207 = new SoftwareVersion(
        major: "1",
        minor: "92",
        build: "1",
        revision: null,
        infoText: '\0'.ToString(CultureInfo.InvariantCulture));

    public static bool IsObsoleteFirmwareVersion(string firmwareVersion, ProductType productType, string model)
    {
        if (string.IsNullOrEmpty(firmwareVersion))
        {
            return false;
        }

        Log.Debug($"Validating firmware version on '{model}' ({productType}): {firmwareVersion}");

        // SoftwareVersion does the parsing and the less-than comparisons below. If it reports the
        // string as not valid, the device is let through.
        var softwareVersion = new SoftwareVersion(firmwareVersion);
        if (!softwareVersion.IsVersionValid)
        {
            return false;
        }

        // A product type not named in either arm falls to the default and is never reported as
        // obsolete here.
        var obsolete = productType switch
        {
            ProductType.Camera or ProductType.Encoder or ProductType.TightRope or ProductType.Radar or
                ProductType.DeviceWithConnectionSupervision or ProductType.LedDriverUnit or ProductType.RemoteIo or ProductType.ScanningDevices => softwareVersion < MinimumFirmwareVersion,
            ProductType.DoorStation => IsObsoleteDoorStation(softwareVersion, model),
            _ => false,
        };

        if (obsolete)
        {
            // Only obsolete results are logged at info level; every parsed call has already been
            // logged at debug level.
            Log.Info($"Obsolete firmware version {firmwareVersion} on '{model}'({productType})");
        }

        return obsolete;
    }

    public static bool IsNewFirmwareNumbering(ProductType productType)
    {
        // Every product type must appear in one of the two arms. A type that is not listed makes
        // this throw through FailException.
        return productType switch
        {
            ProductType.Camera or ProductType.Encoder or ProductType.TightRope or ProductType.Radar or
            ProductType.DeviceWithConnectionSupervision or ProductType.LedDriverUnit or ProductType.AudioDevice or ProductType.PoweredSerialEthernetBridge => false,
            ProductType.DoorStation or ProductType.DoorController or ProductType.EncoderPower or ProductType.LidarSensor or ProductType.RemoteIo or ProductType.ScanningDevices or
            ProductType.SpeakerPoints or ProductType.BodyWorn or ProductType.Thermometer or ProductType.RadioInterface or ProductType.SpeedDome or
            ProductType.IrHeating or ProductType.Proscan or ProductType.AccessController or ProductType.NetworkSwitch or ProductType.Recorder or
            ProductType.Intercom or ProductType.Siren or ProductType.Microphone or ProductType.Decoder or ProductType.Mount => true,
            _ => throw FailException("Unknown product type!")
        };
    }

    private static bool IsObsoleteDoorStation(SoftwareVersion version, string model)
    {
        // Models are matched by exact, case-sensitive string comparison, and a door station model
        // that is not listed is never obsolete.
        switch (model)
        {
            case "TELVONEX A8004-VE":
            case "TELVONEX A8105-E":
                // For these two models, any version with major number 5 is obsolete, in addition
                // to any version below their minimum.
                return version < MinimumFirmwareVersionForA8004AndA8105 || version.Version.Major == 5;
            case "TELVONEX A8207-VE":
                return version < MinimumFirmwareVersionForA8207;
            default:
                return false;
        }
    }
}
