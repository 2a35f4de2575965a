namespace CA.Core.GeoLocation;

/// <summary>
/// The location of the current user.
/// </summary>
public interface ILocationService
{
    /// <summary>
    /// The nation geo id of the current user, or -1 when it is not available.
    /// </summary>
    int GetCurrentLocation();
}
