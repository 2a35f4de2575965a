using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace CA.Core.Net;

/// <summary>
/// DNS lookups, replaceable through this interface.
/// </summary>
public interface IDnsWrapper
{
    string GetHostName();

    Task<IPHostEntry> GetHostEntryAsync(string ipOrHostname);

    Task<IPHostEntry> GetHostEntryAsync(IPAddress ipAddress);

    Task<IPHostEntry> GetHostEntryAsync(string ipOrHostname, CancellationToken cancellationToken);

    IPHostEntry GetHostEntry(string ipOrHostname);
}
