using System.Collections.Generic;
using System.Net;

namespace CA.Core.Net
{
    /// <summary>
    /// Facts about the local network configuration.
    /// </summary>
    public interface INetworkConfigurationInformationService
    {
        IPAddress LoopBack { get; }

        IPAddress IPv6Loopback { get; }

        string LocalHost { get; }

        /// <summary>
        /// The host name of this computer, or empty when it cannot be read.
        /// </summary>
        string Hostname { get; }

        /// <summary>
        /// The IPv4 addresses of the running Wi-Fi and Ethernet interfaces.
        /// </summary>
        IList<IPAddress> GetLocalIPAddresses();
    }
}
