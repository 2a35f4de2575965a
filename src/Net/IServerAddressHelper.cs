using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;

namespace CA.Core.Net;

/// <summary>
/// Lists the local IPv4 addresses with which this machine reaches a given target.
/// </summary>
public interface IServerAddressHelper
{
    Task<IReadOnlyList<string>> GetAddressesUsedByDeviceToReachServerAsStringsAsync(string targetAddress);

    Task<IReadOnlyList<IPAddress>> GetAddressesUsedByDeviceToReachServerAsync(string targetAddress);
}
