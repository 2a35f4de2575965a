/*
 * Implements IDnsWrapper by passing each call unchanged to the matching static System.Net.Dns
 * method, with no caching, retries or error handling of its own.
 */
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace CA.Core.Net.Private;

internal class DnsWrapper : IDnsWrapper
{
    public string GetHostName()
    {
        return Dns.GetHostName();
    }

    public Task<IPHostEntry> GetHostEntryAsync(string ipOrHostname)
    {
        return Dns.GetHostEntryAsync(ipOrHostname);
    }

    public Task<IPHostEntry> GetHostEntryAsync(IPAddress ipAddress)
    {
        return Dns.GetHostEntryAsync(ipAddress);
    }

    /// <summary>
    /// ConfigureAwait(false) keeps the continuation off the caller's synchronization context; the
    /// token can cancel the lookup.
    /// </summary>
    public async Task<IPHostEntry> GetHostEntryAsync(string ipOrHostname, CancellationToken cancellationToken)
    {
        return await Dns.GetHostEntryAsync(ipOrHostname, cancellationToken).ConfigureAwait(false);
    }

    public IPHostEntry GetHostEntry(string ipOrHostname)
    {
        return Dns.GetHostEntry(ipOrHostname);
    }
}
