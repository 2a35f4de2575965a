/*
 * Reads and removes the certificate binding that the Windows HTTP Server API holds for one IP
 * endpoint. Each public call opens the API in config mode, does its work, and closes it again in a
 * finally block, so initialize and terminate stay paired per call. Endpoints go to native code as
 * pinned socket-address bytes (UnmanagedIpEndpoint), wrapped in a query struct (SslQuery) or a set
 * struct held in co-task memory, and that memory is freed before returning. A found thumbprint can
 * then be resolved to a certificate through the injected certificate store.
 */
using System;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using Telvonex.Core.Logging;

namespace CA.Core.Certificates.HttpsBindings
{
    internal sealed class HttpsBinder : IHttpsBinder
    {
        private static readonly NativeMethods.HttpApiVersion HttpApiVersion10 = new NativeMethods.HttpApiVersion(1, 0);

        private readonly ICertificateStore certificateStore;


        public HttpsBinder(ICertificateStore certificateStore)
        {
            this.certificateStore = certificateStore;
        }


        /// <summary>
        /// Deletes the SSL binding for the endpoint, and only the key part of the set struct is
        /// filled. Returns true only when the native call reports zero, and false when
        /// initialization fails.
        /// </summary>
        public bool TryUnbindCertificate(IPEndPoint ipEndPoint)
        {
            if (!TryInitializeHttpApi())
            {
                return false;
            }

            // The using block keeps the endpoint bytes pinned until after the delete call has read
            // them.
            using (var unmanagedIpEndpoint = new UnmanagedIpEndpoint(ipEndPoint))
            {
                IntPtr configInformationPointer = IntPtr.Zero;

                try
                {
                    var configInformation = new NativeMethods.HttpServiceConfigSslSet
                    {
                        KeyDesc = new NativeMethods.HttpServiceConfigSslKey
                        {
                            pIpPort = unmanagedIpEndpoint.IpPointer
                        }
                    };

                    var configInformationSize = Marshal.SizeOf(typeof(NativeMethods.HttpServiceConfigSslSet));
                    configInformationPointer = Marshal.AllocCoTaskMem(configInformationSize);

                    Marshal.StructureToPtr(configInformation, configInformationPointer, true);

                    return DeleteServiceConfiguration(configInformationPointer, configInformationSize) == 0;
                }
                finally
                {
                    // Does nothing while the pointer is still zero, as when allocation or
                    // marshalling threw.
                    Marshal.FreeCoTaskMem(configInformationPointer);
                    TerminateHttpApi();
                }
            }
        }


        public string GetBoundCertificateThumbprintOrDefault(IPEndPoint ipEndPoint)
        {
            if (!TryInitializeHttpApi())
            {
                return null;
            }

            try
            {
                using (var query = new SslQuery(ipEndPoint))
                {
                    return SendQuery(query);
                }
            }
            finally
            {
                TerminateHttpApi();
            }
        }


        /// <summary>
        /// Looks the thumbprint up in the My store. Returns null when no thumbprint was found, and
        /// otherwise whatever the store lookup returns.
        /// </summary>
        public X509Certificate2 GetBoundPublicCertificateOrDefault(IPEndPoint ipEndPoint)
        {
            var thumbprint = GetBoundCertificateThumbprintOrDefault(ipEndPoint);

            if (thumbprint == null)
            {
                return null;
            }

            return certificateStore.GetPublicCertificateByThumbprintOrDefault(StoreName.My, thumbprint);
        }


        /// <summary>
        /// Uses the two-call pattern. A first query with no buffer is expected to fail with
        /// ERROR_INSUFFICIENT_BUFFER and report the size it needs, and a second query then fills a
        /// buffer of that size. The hash bytes are copied out before the finally frees the buffer,
        /// then formatted as hex without separators: bytes 0x1A and 0x2B become "1A-2B" and then
        /// "1A2B".
        /// </summary>
        private string SendQuery(SslQuery query)
        {
            uint result;
            int needBytes;

            result = QueryServiceConfiguration(query, IntPtr.Zero, 0, out needBytes);

            if (result == NativeMethods.ERROR_INSUFFICIENT_BUFFER)
            {
                IntPtr buffer = Marshal.AllocCoTaskMem(needBytes);

                try
                {
                    result = QueryServiceConfiguration(query, buffer, needBytes, out var returnBytes);

                    if (result == NativeMethods.NO_ERROR)
                    {
                        var sslSet = Marshal.PtrToStructure<NativeMethods.HttpServiceConfigSslSet>(buffer);

                        var thumbprintBytes = new byte[sslSet.ParamDesc.SslHashLength];
                        Marshal.Copy(sslSet.ParamDesc.pSslHash, thumbprintBytes, 0, sslSet.ParamDesc.SslHashLength);

                        var thumbprint = BitConverter.ToString(thumbprintBytes).Replace("-", "", StringComparison.Ordinal);
                        return thumbprint;
                    }
                }
                finally
                {
                    Marshal.FreeCoTaskMem(buffer);
                }
            }

            // Reached when the first call returns anything other than ERROR_INSUFFICIENT_BUFFER,
            // or when the second call does not succeed.
            Log.Warn($"Failed to query service configuration, result was '{result}'.");
            return null;
        }


        private static void TerminateHttpApi()
        {
            uint result = NativeMethods.HttpTerminate(NativeMethods.HTTP_INITIALIZE_CONFIG, IntPtr.Zero);

            if (result != NativeMethods.NO_ERROR)
            {
                Log.Warn($"Failed to terminate HTTP API. Result: '{result}'");
            }
        }


        private static bool TryInitializeHttpApi()
        {
            uint result = NativeMethods.HttpInitialize(HttpApiVersion10, NativeMethods.HTTP_INITIALIZE_CONFIG, IntPtr.Zero);

            if (result != NativeMethods.NO_ERROR)
            {
                Log.Warn($"Couldn't initialize HTTPAPI. Return code: '{result}'");
                return false;
            }

            return true;
        }


        /// <summary>
        /// A zero handle and a zero overlapped pointer make this a synchronous call on the SSL
        /// certificate configuration.
        /// </summary>
        private static uint QueryServiceConfiguration(SslQuery query, IntPtr outputPointer, int outputLength, out int returnLength)
        {
            return NativeMethods.HttpQueryServiceConfiguration(IntPtr.Zero, NativeMethods.HttpServiceConfigId.HttpServiceConfigSSLCertInfo, query.Pointer, query.Size, outputPointer, outputLength, out returnLength, IntPtr.Zero);
        }


        private static uint DeleteServiceConfiguration(IntPtr configInfoPointer, int configInfoSize)
        {
            return NativeMethods.HttpDeleteServiceConfiguration(IntPtr.Zero, NativeMethods.HttpServiceConfigId.HttpServiceConfigSSLCertInfo, configInfoPointer, configInfoSize, IntPtr.Zero);
        }
    }
}
