using System.Runtime.InteropServices;

namespace CA.Core.GeoLocation.Private;

/// <summary>
/// The Windows API call of the location service (kernel32).
/// </summary>
internal static class NativeMethods
{
    internal enum GeoIdType
    {
        Nation = 16,
        Region = 14,
    }

    /// <summary>
    /// The geo id of the current user, or -1 (GEOID_NOT_AVAILABLE).
    /// </summary>
    [DllImport("kernel32.dll")]
    internal static extern int GetUserGeoID(GeoIdType geoClass);
}
