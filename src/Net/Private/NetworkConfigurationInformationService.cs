/*
 * Reports fixed loopback addresses and the localhost name, the machine host name, and the IPv4
 * addresses of Ethernet and Wi-Fi interfaces that are up. Failures of the host name lookup and of
 * interface listing are logged and turn into empty results.
 */
using Telvonex.Core.Logging;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace CA.Core.Net.Private
{
    internal class NetworkConfigurationInformationService : INetworkConfigurationInformationService
    {
        public IPAddress LoopBack
        {
            get { return IPAddress.Loopback; }
        }

        public IPAddress IPv6Loopback
        {
            get { return IPAddress.IPv6Loopback; }
        }

        public string LocalHost
        {
            get { return "localhost"; }
        }

        public string Hostname
        {
            get
            {
                try
                {
                    // A SocketException is logged and yields an empty string.
                    return Dns.GetHostName();
                }
                catch (SocketException ex)
                {
                    Log.Warn($"Failed retrieving the Hostname. {ex}");
                    return string.Empty;
                }
            }
        }

        public IList<IPAddress> GetLocalIPAddresses()
        {
            return GetIpAddressesInternal();
        }

        private static IList<IPAddress> GetIpAddressesInternal()
        {
            IList<IPAddress> localIPAddresses = new List<IPAddress>();
            NetworkInterface[] networkInterfaces;

            try
            {
                networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
            }
            catch (NetworkInformationException ex)
            {
                Log.Warn($"Failed getting system's IP addresses: {ex}");
                // If interfaces cannot be listed, an empty list is returned rather than an
                // exception.
                return localIPAddresses;
            }

            foreach (var networkInterface in networkInterfaces)
            {
                // Only these two interface types count, so others such as loopback, tunnel or
                // GigabitEthernet are skipped even when up.
                if ((networkInterface.NetworkInterfaceType == NetworkInterfaceType.Wireless80211
                    || networkInterface.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                    && networkInterface.OperationalStatus == OperationalStatus.Up)
                {
                    var addresses = networkInterface.GetIPProperties().UnicastAddresses;
                    foreach (var addressInfo in addresses)
                    {
                        // IPv6 addresses are left out; an interface with several IPv4 addresses
                        // contributes each of them, in the order listed.
                        if (addressInfo.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            localIPAddresses.Add(addressInfo.Address);
                        }
                    }
                }
            }

            return localIPAddresses;
        }
    }
}
