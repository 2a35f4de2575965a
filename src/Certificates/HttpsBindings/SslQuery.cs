/*
 * Builds an exact-match SSL query for one endpoint in co-task memory, to be passed to
 * HttpQueryServiceConfiguration through Pointer and Size.
 */
using System;
using System.Net;
using System.Runtime.InteropServices;

namespace CA.Core.Certificates.HttpsBindings
{
    internal sealed class SslQuery : IDisposable
    {
        private readonly UnmanagedIpEndpoint unmanagedIpEndpoint;

        private bool isDisposed;

        /// <summary>
        /// The query struct stores the address of the pinned endpoint bytes, so the endpoint must
        /// stay alive until Dispose. Both the endpoint and the query memory are owned by this
        /// object.
        /// </summary>
        public SslQuery(IPEndPoint ipEndPoint)
        {
            var queryInfo = new NativeMethods.HttpServiceConfigSslQuery
            {
                QueryDesc = NativeMethods.HttpServiceConfigQueryType.HttpServiceConfigQueryExact,
                KeyDesc = new NativeMethods.HttpServiceConfigSslKey()
            };

            unmanagedIpEndpoint = new UnmanagedIpEndpoint(ipEndPoint);

            queryInfo.KeyDesc.pIpPort = unmanagedIpEndpoint.IpPointer;
            Size = Marshal.SizeOf(typeof(NativeMethods.HttpServiceConfigSslQuery));
            Pointer = Marshal.AllocCoTaskMem(Size);

            Marshal.StructureToPtr(queryInfo, Pointer, true);
        }


        public IntPtr Pointer { get; }


        public int Size { get; }


        /// <summary>
        /// Unpins the endpoint and frees the query memory. The flag makes a second Dispose do
        /// nothing, so nothing is freed twice.
        /// </summary>
        public void Dispose()
        {
            if (isDisposed)
            {
                return;
            }

            unmanagedIpEndpoint.Dispose();
            Marshal.FreeCoTaskMem(Pointer);

            isDisposed = true;
        }
    }
}
