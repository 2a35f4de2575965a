using System.Net;
using CA.Core.Text;

namespace CA.Core.Extensions.System.Net;

public static class DnsEndPointExtensions
{
    /// <summary>
    /// Example: host "db" with port 5432 gives "db:5432".
    /// </summary>
    public static string ToAddressAndPort(this DnsEndPoint dnsEndPoint) => Txt.I($"{dnsEndPoint.Host}:{dnsEndPoint.Port}");
}
