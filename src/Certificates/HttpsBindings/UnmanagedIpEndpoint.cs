/*
 * Copies an IPEndPoint into a pinned byte array in native socket-address layout, so that its
 * address can be handed to the HTTP API.
 */
using System;
using System.Net;
using System.Runtime.InteropServices;

namespace CA.Core.Certificates.HttpsBindings
{
    internal sealed class UnmanagedIpEndpoint : IDisposable
    {
        private GCHandle socketAddressHandle;
        private bool isDisposed;

        public UnmanagedIpEndpoint(IPEndPoint ipEndPoint)
        {
            SocketAddress socketAddress = ipEndPoint.Serialize();

            var socketAddressBytes = new byte[socketAddress.Size];

            for (int i = 0; i < socketAddress.Size; i++)
            {
                socketAddressBytes[i] = socketAddress[i];
            }

            // Pinning keeps the array from moving while native code reads it through IpPointer.
            // The pointer is valid only until Dispose frees the handle.
            socketAddressHandle = GCHandle.Alloc(socketAddressBytes, GCHandleType.Pinned);
            IpPointer = socketAddressHandle.AddrOfPinnedObject();
        }


        public IntPtr IpPointer { get; }


        /// <summary>
        /// The flag makes a second call do nothing.
        /// </summary>
        public void Dispose()
        {
            if (isDisposed)
            {
                return;
            }

            socketAddressHandle.Free();
            isDisposed = true;
        }
    }
}
