using System;
using System.Net;
using System.Runtime.InteropServices;

namespace CA.Core.Certificates.HttpsBindings
{
    /// <summary>
    /// Pins a copy of the serialized socket address so native code can read it through IpPointer
    /// until Dispose.
    /// </summary>
    internal sealed class UnmanagedIpEndpoint : IDisposable
    {
        private GCHandle socketAddressHandle;
        private bool isDisposed;

        public UnmanagedIpEndpoint(IPEndPoint ipEndPoint)
        {
            SocketAddress socketAddress = ipEndPoint.Serialize();

            var ipAddres = new byte[socketAddress.Size];

            // Copied byte by byte because SocketAddress exposes only an indexer.
            for (int i = 0; i < socketAddress.Size; i++)
            {
                ipAddres[i] = socketAddress[i];
            }

            socketAddressHandle = GCHandle.Alloc(ipAddres, GCHandleType.Pinned);
            IpPointer = socketAddressHandle.AddrOfPinnedObject();
        }


        public IntPtr IpPointer { get; }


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
