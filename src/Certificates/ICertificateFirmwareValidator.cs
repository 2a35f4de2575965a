/*
 * Decides HTTPS support from a firmware version string and a product type.
 */
using WindowsClientApi.DeviceHandling.Devices;

namespace CA.Core.Certificates;

public interface ICertificateFirmwareValidator
{
    bool SupportsHttps(string firmwareVersion, ProductType productType);
}
