/*
 * Exposes internal and full mDNS service names for the server and the gateway.
 */
namespace CA.Core.ApplicationSettings;

public interface IServerDiscoveryNames
{
    string MdnsServiceNameInternal { get; }

    string MdnsServiceNameFull { get; }

    string MdnsGatewayServiceNameInternal { get; }

    string MdnsGatewayServiceNameFull { get; }
}
