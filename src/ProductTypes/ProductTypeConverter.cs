/*
 * Converts a product type string to ProductType, first by exact lookup in a fixed table and then
 * through DefaultProductTypeConverter's keyword rules. Table entries override the keyword rules.
 * For example, "Network Audio Amplifier" gives AudioDevice rather than Speaker, and "Network Radar
 * Detector" gives DistanceMeasuringDevice rather than Radar. Null, empty or unmatched text gives
 * NotDefined.
 */
using System.Collections.Generic;
using Telvonex.Core.Logging;
using WindowsClientApi.DeviceHandling.Devices;

namespace CA.Core.ProductTypes;

public static class ProductTypeConverter
{
    /// <summary>
    /// Uses the default case-sensitive comparer, so "network camera" misses here and becomes Camera
    /// only through the keyword rules. Several labels share one value, but each key must be unique,
    /// or the initializer throws when the type is first used.
    /// </summary>
    private static readonly Dictionary<string, ProductType> ProductTypeMappings = new()
    {
        { "Body Worn Activation Kit", ProductType.BodyWornActivationKit },
        { "Demo Device", ProductType.DemoDevice },
        { "Prerecorded video", ProductType.DemoDevice },
        { "Network Video Intercom", ProductType.DoorStation },
        { "Network Intercom", ProductType.DoorStation },
        { "Network Video Door Station", ProductType.DoorStation },
        { "Media Uri Device", ProductType.MediaDevice },
        { "Stream", ProductType.MediaDevice },
        { "Network Camera", ProductType.Camera },
        { "Network Dome Camera", ProductType.Camera },
        { "Dome Camera", ProductType.Camera },
        { "License Plate Camera", ProductType.Camera },
        { "Network Door Controller", ProductType.DoorController },
        { "Networked Door Controller", ProductType.DoorController },
        { "Network PACS prototype", ProductType.DoorController },
        { "Network IO Audio Module", ProductType.AudioDevice },
        { "Network Audio Amplifier", ProductType.AudioDevice },
        { "Network Audio Bridge", ProductType.AudioDevice },
        { "Network Audio Module", ProductType.AudioDevice },
        { "Connectivity Hub", ProductType.AudioDevice },
        { "Network Video Decoder", ProductType.Videowall },
        { "Video Decoder", ProductType.VideoDecoder },
        { "Network Video Encoder", ProductType.VideoEncoder },
        { "Network Video Recorder", ProductType.VideoRecorder },
        { "Onvif Network Camera", ProductType.Onvif },
        { "PTZ Network Camera", ProductType.CameraPtz },
        { "PTZ Dome Network Camera", ProductType.CameraPtz },
        { "Thermal Network Camera", ProductType.CameraThermalSingleHeadCamera },
        { "Temperature Alarm Camera", ProductType.CameraThermalSingleHeadCamera },
        { "Security Radar", ProductType.Radar },
        { "Network Strobe Siren", ProductType.NetworkStrobeSiren },
        { "Network IO Module", ProductType.DigitalOutputModule },
        { "Network Radar Detector", ProductType.DistanceMeasuringDevice },
        { "Network Speaker", ProductType.Speaker },
        { "Network Switch", ProductType.Lowband },
        { "3D People Counter", ProductType.ThreeChannelDevice },
        { "Virtual Camera", ProductType.VCA },
        { "Body Worn Camera", ProductType.BodyWornCamera },
        { "Network White-LED Illuminator", ProductType.WhiteLedLampWithChannels },
        { "Network IR-LED Illuminator", ProductType.InfraredIlluminator },
        { "In-Vehicle Virtual Camera", ProductType.InVehicleCamera }
    };

    public static ProductType ToProductType(string productType)
    {
        // Checked first because a dictionary lookup throws on a null key.
        if (string.IsNullOrEmpty(productType))
        {
            return ProductType.NotDefined;
        }

        // "Body Worn Camera" is matched here as BodyWornCamera; the keyword rules would otherwise
        // classify it as a plain Camera.
        if (ProductTypeMappings.TryGetValue(productType, out var convertedProductType))
        {
            return convertedProductType;
        }

        if (DefaultProductTypeConverter.TryConvertToDefaultProductType(productType, out var defaultProductType))
        {
            return defaultProductType;
        }

        // Only text that matches neither the table nor a keyword rule is logged; null or empty
        // input returns silently.
        Log.Debug($"Unknown product type: {productType}");

        return ProductType.NotDefined;
    }
}
