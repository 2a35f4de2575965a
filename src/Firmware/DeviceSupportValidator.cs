using WindowsClientApi.DeviceHandling.Devices;

namespace CA.Core.Firmware
{
    /// <summary>
    /// Decides whether a device model and firmware combination is supported by this client.
    /// </summary>
    public static class DeviceSupportValidator
    {
        public static bool IsSupported(string deviceModel, string deviceFirmware, DeviceProductType deviceProductType,
            bool isOnvif = false)
        {
            return IsSupported(deviceModel, deviceFirmware, IsNetworkSwitch(deviceProductType), isOnvif);
        }

        public static bool IsSupported(string deviceModel, string deviceFirmware, ProductType productType, bool isOnvif = false)
        {
            return IsSupported(deviceModel, deviceFirmware, IsNetworkSwitch(productType), isOnvif);
        }

        /// <summary>
        /// Checks run in a fixed order: a null model, then a network switch, then the T87 firmware
        /// floor, then the ONVIF flag. An ONVIF device whose model starts with "TELVONEX T87" is judged
        /// by firmware alone.
        /// </summary>
        private static bool IsSupported(string deviceModel, string deviceFirmware, bool isNetworkSwitch, bool isOnvif)
        {
            if (deviceModel == null)
            {
                return false;
            }

            if (isNetworkSwitch)
            {
                return false;
            }

            // The model prefix is compared without regard to case, so "telvonex t87..." also matches.
            if (deviceModel.StartsWith("TELVONEX T87", System.StringComparison.OrdinalIgnoreCase))
            {
                SoftwareVersion firmware = new SoftwareVersion(deviceFirmware);
                SoftwareVersion minimumSupportFirmware = new SoftwareVersion("5.1.8.2");

                // Firmware that does not parse as a version is unsupported, whatever its value.
                // Otherwise it must be at least 5.1.8.2.
                return firmware.IsVersionValid && firmware >= minimumSupportFirmware;
            }

            // Every other non-switch model is supported unless it was reached through ONVIF.
            return !isOnvif;
        }

        private static bool IsNetworkSwitch(DeviceProductType deviceProductType)
        {
            return deviceProductType == DeviceProductType.NetworkSwitch;
        }

        private static bool IsNetworkSwitch(ProductType productType)
        {
            return productType == ProductType.NetworkSwitch;
        }
    }
}
