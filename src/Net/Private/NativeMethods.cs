using System;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using JetBrains.Annotations;

namespace CA.Core.Net.Private
{
    /// <remarks>
    /// The methods have very similar calls on all platforms. (IOCtl is different but GetBestInterfaceEx is the same).
    /// The linux lib does not have BestInterface, so some experimentation required to know how it behaves.
    /// </remarks>
    internal class NativeMethods
    {
        // source: microsoft samples https://code.msdn.microsoft.com/Get-the-network-interface-765f164c
        [DllImport("Iphlpapi.dll", EntryPoint = "GetBestInterfaceEx")]
        private static extern int GetBestInterfaceExNative(ref SockAddrInIpv4 pDestAddr, out uint pdwBestIfIndex);

        /// <summary>
        /// Same native entry point overloaded for sockaddr_in6; the marshaller picks the layout
        /// from the argument type.
        /// </summary>
        [DllImport("Iphlpapi.dll", EntryPoint = "GetBestInterfaceEx")]
        private static extern int GetBestInterfaceExNative(ref SockAddrInIpv6 pDestAddr, out uint pdwBestIfIndex);

        /// <summary>
        /// Field order and fixed array sizes must match the native layout exactly: 2+2+4+8 = 16
        /// bytes.
        /// </summary>
        private struct SockAddrInIpv4
        {
            // sockaddr_in
            // https://msdn.microsoft.com/en-us/subscriptions/zdhw2xb8(v=vs.80).aspx?f=255&MSPPError=-2147217396
            private short Family; // AF_INET = 2
            private short Port;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            private byte[] Addr;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            private byte[] Zero;

            public SockAddrInIpv4(IPAddress ipAddress)
            {
                // AddressFamily.InterNetwork has value 2, matching AF_INET, so the cast needs no
                // mapping.
                Family = (short)ipAddress.AddressFamily;
                Port = 0;
                Addr = ipAddress.GetAddressBytes();
                // The eight trailing bytes must be zero in a sockaddr_in.
                Zero = new byte[8];
            }
        }

        /// <summary>
        /// Layout is 2+2+4+16+4 = 28 bytes, matching sockaddr_in6.
        /// </summary>
        private struct SockAddrInIpv6
        {
            // sockaddr_in6
            // https://msdn.microsoft.com/en-us/library/windows/desktop/ms740496(v=vs.85).aspx
            private short Family; // AF_INET6 = 23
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
                // The scope id is kept so link-local destinations resolve to the interface of
                // their zone.
                ScopeId = (int)ipAddress.ScopeId;
            }
        }

        /// <summary>
        /// Gets best the network interface for communicating with the supplied destination address.
        /// </summary>
        /// <param name="destinationAddress">Destination address to resolve the interface.</param>
        /// <returns>Best network interface to use or <see langword="null"/> if not found.</returns>
        /// <exception cref="Win32Exception">
        /// Thrown in case of specific errors - ERROR_INVALID_PARAMETER,
        /// ERROR_NOT_FOUND, ERROR_NO_DATA (not available).
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">Thrown if input argument has unexpected address family.</exception>
        [CanBeNull]
        public static NetworkInterface GetBestInterface([NotNull] IPAddress destinationAddress)
        {
            // Only IPv4 and IPv6 have sockaddr layouts here; every other family is rejected before
            // any native call.
            switch (destinationAddress.AddressFamily)
            {
                case AddressFamily.InterNetwork:
                    return GetBestInterfaceIpv4(destinationAddress);
                case AddressFamily.InterNetworkV6:
                    return GetBestInterfaceIpv6(destinationAddress);
                default:
                    // has nothing to do with a platform
                    throw new ArgumentOutOfRangeException(nameof(destinationAddress), $"Unexpected address family {destinationAddress.AddressFamily}");
            }
        }

        private static NetworkInterface GetBestInterfaceIpv4(IPAddress destinationAddress)
        {
            int result;
            uint index;

            // A nonzero return is a Win32 error code; zero means index holds the chosen interface
            // index.
            var destination = new SockAddrInIpv4(destinationAddress);
            result = GetBestInterfaceExNative(ref destination, out index);
            if (result != 0)
            {
                throw new Win32Exception(result);
            }

            // Returns null when no enumerated interface has that index, e.g. if interfaces changed
            // since the native call.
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
            // SingleOrDefault throws if two IPv4 interfaces report the same index.
            return NetworkInterface
                .GetAllNetworkInterfaces()
                .Where(i => i.Supports(NetworkInterfaceComponent.IPv4))
                .SingleOrDefault(i =>
                {
                    var p = i.GetIPProperties().GetIPv4Properties();
                    // GetIPv4Properties may be null for interfaces without IPv4 configuration, so
                    // those are skipped.
                    return p != null && p.Index == index;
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
                    var p = i.GetIPProperties().GetIPv6Properties();
                    // Same lookup by index using the IPv6 properties.
                    return p != null && p.Index == index;
                });
        }
    }
}
