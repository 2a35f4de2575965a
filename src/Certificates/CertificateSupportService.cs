/*
 * Decides whether a device supports certificates from its firmware version string and product
 * type, treating missing or unparseable versions as supported and checking the rest against a
 * per-family minimum.
 */
using CA.Core.Firmware;

namespace CA.Core.Certificates
{
    public static class CertificateSupportService
    {
        /// <summary>
        /// Minimum for products on the older firmware numbering, built from major "5" and minor
        /// "50".
        /// </summary>
        private static readonly SoftwareVersion MinimumCameraFirmware = new SoftwareVersion("5", "50", null, null, '\0'.ToString());
        private static readonly SoftwareVersion MinimumPacsFirmware = new SoftwareVersion("1", "25", null, null, '\0'.ToString());

        public static bool HasCertificateSupport(string firmwareVersion, DeviceProductType productType)
        {
            // With no version to check, support is assumed.
            if (string.IsNullOrEmpty(firmwareVersion))
            {
                return true;
            }

            // Products on the older numbering all use the camera minimum, whatever their type.
            if (!FirmwareValidator.IsNewFirmwareNumbering(productType))
            {
                return IsCompatibleCameraFirmware(firmwareVersion);
            }

            switch (productType)
            {
                case DeviceProductType.NetworkDoorController:
                    return IsCompatiblePacsFirmware(firmwareVersion);
                case DeviceProductType.NetworkSwitch:
                    // Switches on the newer numbering never report support, whatever their
                    // version.
                    return false;
                default:
                    return true;
            }
        }

        private static bool IsCompatibleCameraFirmware(string firmwareVersion)
        {
            var version = new SoftwareVersion(firmwareVersion);
            // An unparseable version is accepted; a valid one must reach the minimum.
            return !version.IsVersionValid || version >= MinimumCameraFirmware;
        }

        private static bool IsCompatiblePacsFirmware(string firmwareVersion)
        {
            var version = new SoftwareVersion(firmwareVersion);
            return !version.IsVersionValid || version >= MinimumPacsFirmware;
        }
    }
}
