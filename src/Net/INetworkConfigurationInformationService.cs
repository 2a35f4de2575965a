using System.Collections.Generic;
using System.Net;

namespace CA.Core.Net;

/// <summary>
/// Facts about this machine's network: host name, loopbacks and the IPv4 addresses of its Wi-Fi and
/// Ethernet interfaces.
/// </summary>
public interface INetworkConfigurationInformationService
{
    IPAddress LoopBack { get; }

    IPAddress IPv6Loopback { get; }

    string LocalHost { get; }

    string Hostname { get; }

    IList<IPAddress> GetLocalIPAddresses();
}
