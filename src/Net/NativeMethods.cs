using System;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using JetBrains.Annotations;

namespace CA.Core.Net;

/// <summary>
/// Contains native platform API functionality
/// </summary>
public static class NativeMethods
{
    [DllImport("iphlpapi.dll", ExactSpelling = true)]
    private static extern int SendARP(int destIp, int srcIp, byte[] macAddress, ref int macLength);

    [DllImport("Iphlpapi.dll", EntryPoint = "GetBestInterfaceEx")]
    private static extern int GetBestInterfaceExNative(ref SockAddrInIpv4 pDestAddr, out uint pdwBestIfIndex);

    [DllImport("Iphlpapi.dll", EntryPoint = "GetBestInterfaceEx")]
    private static extern int GetBestInterfaceExNative(ref SockAddrInIpv6 pDestAddr, out uint pdwBestIfIndex);

    /// <summary>
    /// Returns null when no interface with the routed index supports that address family, or when
    /// it cannot be resolved to exactly one.
    /// </summary>
    [CanBeNull]
    public static NetworkInterface GetBestInterface([System.Diagnostics.CodeAnalysis.NotNull] IPAddress destinationAddress)
    {
        switch (destinationAddress.AddressFamily)
        {
            case AddressFamily.InterNetwork:
                return GetBestInterfaceIpv4(destinationAddress);
            case AddressFamily.InterNetworkV6:
                return GetBestInterfaceIpv6(destinationAddress);
            default:
                // Only IPv4 and IPv6 are routable here; any other family is rejected before any
                // native call.
                throw new ArgumentOutOfRangeException(
                    nameof(destinationAddress),
                    $"Unexpected address family {destinationAddress.AddressFamily}");
        }
    }

    /// <summary>
    /// PInvoke for the unmanaged method SendARP in Iphlpapi.dll.
    /// The SendARP function sends an Address Resolution Protocol (ARP) request to obtain the physical (MAC) address that corresponds to the specified IP version 4 (IPv4) address.
    /// </summary>
    /// <param name="destIp">
    /// Specifies the IPv4 address of the destination, in the form of an integer. The address specified should be in host byte order.
    /// This is the reverse of the byte order that is returned by the IPAddress.GetAddressBytes method, which returns the bytes in network byte order.
    /// </param>
    /// <param name="srcIp">
    /// Specifies the IPv4 address of the sender, in the form of an integer. This address is used to select the appropriate interface for sending the ARP request.
    /// The address is in host byte order.
    /// </param>
    /// <param name="macAddress">Specifies the address of the buffer that is filled with the physical address for the destPointer IPv4 address.</param>
    /// <param name="macLength">On input, this variable must be set to the length, in bytes, of the macAddress buffer. On success, the SendARP function sets the variable to the number of bytes written to the buffer.</param>
    /// <returns>Integer value indicating the success or failure of the function. A NO_ERROR indicated success, any other value is an error code (see winerror.h).</returns>
    public static int GetMacAddress(int destIp, int srcIp, byte[] macAddress, ref int macLength)
    {
        // destIp and srcIp are in host byte order, the reverse of what IPAddress.GetAddressBytes
        // returns.
        return SendARP(destIp, srcIp, macAddress, ref macLength);
    }

    private static NetworkInterface GetBestInterfaceIpv4(IPAddress destinationAddress)
    {
        int result;
        uint index;

        var destination = new SockAddrInIpv4(destinationAddress);
        result = GetBestInterfaceExNative(ref destination, out index);

        // A non-zero result is a Win32 error code, surfaced as Win32Exception.
        if (result != 0)
        {
            throw new Win32Exception(result);
        }

        return GetIpv4NetworkInterfaceByIndex(index);
    }

    private static NetworkInterface GetBestInterfaceIpv6(IPAddress destinationAddress)
    {
        int result;
        uint index;

        var destination = new SockAddrInIpv6(destinationAddress);
        result = GetBestInterfaceExNative(ref destination, out index);

        if (result != 0)
        {
            throw new Win32Exception(result);
        }

        return GetIpv6NetworkInterfaceByIndex(index);
    }

    [CanBeNull]
    private static NetworkInterface GetIpv4NetworkInterfaceByIndex(uint index)
    {
        // SingleOrDefault throws if two interfaces report the same index, and returns null if none
        // do.
        return NetworkInterface
            .GetAllNetworkInterfaces()
            .Where(i => i.Supports(NetworkInterfaceComponent.IPv4))
            .SingleOrDefault(i =>
            {
                var properties = i.GetIPProperties().GetIPv4Properties();
                return properties != null && properties.Index == index;
            });
    }

    [CanBeNull]
    private static NetworkInterface GetIpv6NetworkInterfaceByIndex(uint index)
    {
        return NetworkInterface
            .GetAllNetworkInterfaces()
            .Where(i => i.Supports(NetworkInterfaceComponent.IPv6))
            .SingleOrDefault(i =>
            {
                var properties = i.GetIPProperties().GetIPv6Properties();
                return properties != null && properties.Index == index;
            });
    }

    /// <summary>
    /// Matches the native sockaddr_in layout: 2-byte family, 2-byte port, 4 address bytes and 8
    /// bytes of padding, 16 bytes in total.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct SockAddrInIpv4
    {
        private short Family;
        private short Port;

        /// <summary>
        /// GetAddressBytes for IPv4 is always 4 bytes, which fits SizeConst 4.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        private byte[] Addr;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        private byte[] Zero;

        public SockAddrInIpv4(IPAddress ipAddress)
        {
            Family = (short)ipAddress.AddressFamily;
            Port = 0;
            // Network byte order, as sockaddr expects.
            Addr = ipAddress.GetAddressBytes();
            Zero = new byte[8];
        }
    }

    /// <summary>
    /// Matches the native sockaddr_in6 layout: family, port, flow info, 16 address bytes and scope
    /// id, 28 bytes in total.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct SockAddrInIpv6
    {
        private short Family;
        private short Port;
        private int FlowInfo;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        private byte[] Addr;
        private int ScopeId;

        public SockAddrInIpv6(IPAddress ipAddress)
        {
            Family = (short)ipAddress.AddressFamily;
            Port = 0;
            FlowInfo = 0;
            Addr = ipAddress.GetAddressBytes();
            // The scope id picks the interface for link-local addresses; ScopeId is only valid for
            // IPv6, which the caller guarantees.
            ScopeId = (int)ipAddress.ScopeId;
        }
    }
}
