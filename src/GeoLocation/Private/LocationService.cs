/*
 * Asks the operating system for the user's nation geo ID once, logs it and caches it for the
 * service's lifetime. A failed lookup is logged, and -1 is returned and cached in its place.
 */
using System.ComponentModel;
using Telvonex.Core.DependencyInjection;

namespace CA.Core.GeoLocation.Private;

[SingleInstance]
internal class LocationService : ILocationService
{
    private const int GeoidNotAvailable = -1;

    private readonly Lazy<int> geoId = new Lazy<int>(GetLocation);

    public int GetCurrentLocation()
    {
        return this.geoId.Value;
    }

    private static int GetLocation()
    {
        try
        {
            var geoId = NativeMethods.GetUserGeoID(NativeMethods.GeoIdType.Nation);
            Telvonex.Core.Logging.Log.Info("Current location: {0}", geoId);
            return geoId;
        }
        catch (Win32Exception ex)
        {
            Telvonex.Core.Logging.Log.Error("Failed to get current location: {0}", ex);
            return GeoidNotAvailable;
        }
    }
}
