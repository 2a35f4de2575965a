using System;
using System.Threading;
using System.Threading.Tasks;
using CA.Core.Threading;

namespace CA.Core.Net;

/// <summary>
/// Watches whether the internet can be reached (Start/Stop through IStartableService/IStoppableService).
/// </summary>
public interface IInternetAvailabilityService
{
    event EventHandler<EventArgs<bool>> IsConnectedToInternetChanged;

    bool IsConnectedToInternet { get; }

    /// <summary>
    /// Waits for the first result after Start, then gives the current state.
    /// </summary>
    Task<bool> GetIsConnectedToInternetAsync(CancellationToken ct);

    void CheckInternetConnectionIfOffline();
}
