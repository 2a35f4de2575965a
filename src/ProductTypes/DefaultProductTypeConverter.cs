/*
 * Maps free-form product type text to a ProductType by keywords. The text is lower-cased and split
 * on spaces and hyphens, and rules are tested in a fixed order, so earlier rules win; camera text
 * takes precedence over the speaker, I/O and radar rules. The method returns false with NotDefined
 * when no rule fits.
 */
using System.Linq;
using WindowsClientApi.DeviceHandling.Devices;

namespace CA.Core.ProductTypes;

public static class DefaultProductTypeConverter
{
    private const string CameraIdentifier = "camera";
    private const string AudioIdentifier = "audio";
    private const string VideoIdentifier = "video";
    private const string RadarIdentifier = "radar";
    private const string SpeakerIdentifier = "speaker";
    private const string PtzIdentifier = "ptz";
    private const string ThermalIdentifier = "thermal";
    private const string ThermographicIdentifier = "thermographic";
    private const string TemperatureIdentifier = "temperature";
    private const string IOIdentifier = "i/o";
    private const string EncoderIdentifier = "encoder";
    private const string RecorderIdentifier = "recorder";
    private const string DoorIdentifier = "door";
    private const string ControllerIdentifier = "controller";
    private const string StationIdentifier = "station";
    private const string ThreeDIdentifier = "3d";
    private const string BodyWornIdentifier = "bodyworn";
    private const string SensorIdentifier = "sensor";

    public static bool TryConvertToDefaultProductType(string productTypeText, out WindowsClientApi.DeviceHandling.Devices.ProductType productType)
    {
        // Sets the out value up front, so every false path, including door or video text without a
        // qualifying keyword, returns NotDefined.
        productType = ProductType.NotDefined;

        // "bodyworn" must be a single token, so "Body Worn Camera" (tokens body, worn, camera)
        // still counts as a camera here.
        if (ContainsIdentifiers(productTypeText, CameraIdentifier) && !ContainsIdentifiers(productTypeText, BodyWornIdentifier))
        {
            // A camera with no further qualifier stays Camera and still returns true.
            productType = ProductType.Camera;

            // The qualifier order matters: "PTZ Thermal Camera" becomes CameraPtz because ptz is
            // checked before thermal.
            if (ContainsIdentifiers(productTypeText, PtzIdentifier))
            {
                productType = ProductType.CameraPtz;
                return true;
            }

            if (ContainsIdentifiers(productTypeText, ThermalIdentifier, ThermographicIdentifier, TemperatureIdentifier))
            {
                productType = ProductType.CameraThermalSingleHeadCamera;
                return true;
            }

            if (ContainsIdentifiers(productTypeText, RadarIdentifier))
            {
                productType = ProductType.CameraRadar;
                return true;
            }

            return true;
        }

        // Audio text maps to Speaker here, not AudioDevice.
        if (ContainsIdentifiers(productTypeText, SpeakerIdentifier) || ContainsIdentifiers(productTypeText, AudioIdentifier))
        {
            productType = ProductType.Speaker;
            return true;
        }

        // Only the exact token "i/o" matches, since "/" is not a separator; "IO" stays one token,
        // and "I-O" splits into "i" and "o".
        if (ContainsIdentifiers(productTypeText, IOIdentifier))
        {
            productType = ProductType.DigitalOutputModule;
            return true;
        }

        if (ContainsIdentifiers(productTypeText, RadarIdentifier))
        {
            productType = ProductType.Radar;
            return true;
        }

        // Door text with neither station nor controller falls through to the later rules instead
        // of returning.
        if (ContainsIdentifiers(productTypeText, DoorIdentifier))
        {
            if (ContainsIdentifiers(productTypeText, StationIdentifier))
            {
                productType = ProductType.DoorStation;
                return true;
            }

            if (ContainsIdentifiers(productTypeText, ControllerIdentifier))
            {
                productType = ProductType.DoorController;
                return true;
            }
        }

        if (ContainsIdentifiers(productTypeText, VideoIdentifier))
        {
            if (ContainsIdentifiers(productTypeText, EncoderIdentifier))
            {
                productType = ProductType.VideoEncoder;
                return true;
            }

            if (ContainsIdentifiers(productTypeText, RecorderIdentifier))
            {
                productType = ProductType.VideoRecorder;
                return true;
            }
        }

        // "3d" must stand alone as a token, as in "3D People Counter".
        if (ContainsIdentifiers(productTypeText, ThreeDIdentifier))
        {
            productType = ProductType.ThreeChannelDevice;
            return true;
        }

        // Any lone "sensor" token yields ThermographicTemperatureSensor, whatever the other words
        // are.
        if (ContainsIdentifiers(productTypeText, SensorIdentifier))
        {
            productType = ProductType.ThermographicTemperatureSensor;
            return true;
        }

        return false;
    }

    /// <summary>
    /// True when any identifier equals a whole token; substrings do not count, so "cameras" does
    /// not match "camera". Identifiers must be lower-case, because only the text is lowered. Null
    /// input gives false.
    /// </summary>
    private static bool ContainsIdentifiers(string productTypeText, params string[] identifiers)
    {
        if (identifiers == null || identifiers.IsEmpty())
        {
            return false;
        }

        if (string.IsNullOrEmpty(productTypeText))
        {
            return false;
        }

        // Consecutive separators produce empty tokens, which match no identifier. Invariant
        // lower-casing keeps the result independent of the current culture.
        return productTypeText.ToLowerInvariant().Split([' ', '-']).ToList().Intersect(identifiers).Any();
    }
}
