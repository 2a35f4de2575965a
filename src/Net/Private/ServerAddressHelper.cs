/*
 * Finds the local IPv4 addresses the device uses toward a target: the target is parsed as an IP
 * literal or resolved by DNS with a three-second limit, the address is handed to
 * NativeMethods.GetBestInterface, and the IPv4 unicast addresses of the returned interface are
 * listed. A null target, a failed lookup or a null interface each end in an empty list.
 */
using Telvonex.Core.DependencyInjection;
using Telvonex.Core.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace CA.Core.Net.Private
{
    /// <summary>
    /// Tools for listing all the IP Addresses with which the current device can reach a given target.
    /// </summary>
    [SingleInstance]
    internal class ServerAddressHelper : IServerAddressHelper
    {
        private readonly IDnsWrapper dnsWrapper;

        public ServerAddressHelper(IDnsWrapper dnsWrapper)
        {
            this.dnsWrapper = dnsWrapper;
        }
        public async Task<IReadOnlyList<string>> GetAddressesUsedByDeviceToReachServerAsStringsAsync(string targetAddress)
        {
            return (await GetAddressesUsedByDeviceToReachServerAsync(targetAddress)).Select(address => address.ToString()).ToArray();
        }

        public async Task<IReadOnlyList<IPAddress>> GetAddressesUsedByDeviceToReachServerAsync(string targetAddress)
        {
            var ipAddress = await TryGetIPAddressAsync(targetAddress);
            if (ipAddress == null)
            {
                return new List<IPAddress>(); 
            }
            var localInterface = NativeMethods.GetBestInterface(ipAddress);
            // A null interface result is handled like a failed lookup and gives an empty list.
            return localInterface == null ? new List<IPAddress>() : GetServerAddresses(localInterface);
        }

        [JetBrains.Annotations.ItemCanBeNull]
        private async Task<IPAddress> TryGetIPAddressAsync(string targetAddress)
        {
            if (targetAddress == null)
            {
                return null;
            }

            if (IPAddress.TryParse(targetAddress, out var address))
            {
                return address;
            }

            var entry = await TryGetIPHostEntryAsync(targetAddress);
            // Only the first resolved address is used, so its family depends on the resolver's
            // order; an empty entry or a failed lookup gives null.
            return entry?.AddressList.FirstOrDefault();
        }

        [JetBrains.Annotations.ItemCanBeNull]
        private async Task<IPHostEntry> TryGetIPHostEntryAsync([NotNull] string targetAddress)
        {
            IPHostEntry hostEntry = null;
            var timeout = TimeSpan.FromSeconds(3);

            // The token cancels the lookup after three seconds; a timeout returns null at once,
            // while socket errors and over-long names are logged and fall through to return the
            // still-null entry.
            var cts = new CancellationTokenSource(timeout);
            try
            {
                hostEntry = await dnsWrapper.GetHostEntryAsync(targetAddress, cts.Token);
            }
            catch (OperationCanceledException)
            {
                Log.Debug($"Failed to get IP host entry for '{targetAddress}' within the timeout {timeout}");
                return null;
            }
            catch (SocketException ex)
            {
                Log.Warn($"Failed to get IP host entry for '{targetAddress}'. Exception: {ex}");
            }
            catch (ArgumentOutOfRangeException)
            {
                Log.Warn($"Invalid address was provided, maximum characters allowed is 255 but was {targetAddress.Length}. " +
                         $"Address: '{targetAddress}'");
            }

            return hostEntry;
        }

        [return: NotNull]
        private static IReadOnlyList<IPAddress> GetServerAddresses([NotNull] NetworkInterface networkInterface)
        {
            // An interface with no IPv4 unicast address gives an empty list, never null.
            return networkInterface.GetIPProperties().UnicastAddresses
                .Select(addressInfo => addressInfo.Address).Where(IsIPv4Address).ToList();
        }

        private static bool IsIPv4Address([NotNull] IPAddress address)
        {
            return address.AddressFamily == AddressFamily.InterNetwork;
        }
    }
}
