/*
 * Declares the httpapi.dll functions and structs used to initialize the HTTP Server API in config
 * mode and to query or delete SSL certificate bindings. The structs mirror the native layouts
 * field by field, because they are copied to and from unmanaged memory with Marshal.StructureToPtr
 * and PtrToStructure.
 */
using System;
using System.Net.Sockets;
using System.Runtime.InteropServices;

namespace CA.Core.Certificates.HttpsBindings
{
    internal class NativeMethods
    {
        /// <summary>
        /// From Microsoft Sdk (Win32Error.cs)
        /// </summary>
        public const uint NO_ERROR = 0;

        /// <summary>
        /// From Microsoft Sdk (Win32Error.cs)
        /// </summary>
        public const int ERROR_INSUFFICIENT_BUFFER = 122;

        /// <summary>
        /// https://msdn.microsoft.com/en-us/library/windows/desktop/aa364497(v=vs.85).aspx
        /// </summary>
        public const uint HTTP_INITIALIZE_CONFIG = 0x00000002;

        /// <summary>
        /// Values must match the native configuration ids. Only HttpServiceConfigSSLCertInfo is
        /// passed by the calls shown here.
        /// </summary>
        public enum HttpServiceConfigId
        {
            HttpServiceConfigIPListenList = 0,
            HttpServiceConfigSSLCertInfo = 1,
            HttpServiceConfigUrlAclInfo = 2,
            HttpServiceConfigMax = 3
        }


        /// <summary>
        /// HttpServiceConfigQueryExact looks up one binding by its key, while the Next type walks
        /// through all bindings using dwToken.
        /// </summary>
        public enum HttpServiceConfigQueryType
        {
            HttpServiceConfigQueryExact = 0,
            HttpServiceConfigQueryNext = 1,
            HttpServiceConfigQueryMax = 2
        }


        /// <summary>
        /// Two 16-bit fields passed by value to HttpInitialize; Pack = 2 keeps the struct at four
        /// bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 2)]
        public struct HttpApiVersion
        {
            public ushort HttpApiMajorVersion;
            public ushort HttpApiMinorVersion;

            public HttpApiVersion(ushort majorVersion, ushort minorVersion)
            {
                HttpApiMajorVersion = majorVersion;
                HttpApiMinorVersion = minorVersion;
            }
        }

        /// <summary>
        /// pIpPort points to socket-address bytes, such as those pinned by UnmanagedIpEndpoint.
        /// </summary>
        public struct HttpServiceConfigSslKey
        {
            public IntPtr pIpPort;
        }


        /// <summary>
        /// Read out of the query output buffer. The field order and the pointer-sized fields must
        /// stay as they are, or PtrToStructure reads the hash length and hash pointer from the
        /// wrong offsets.
        /// </summary>
        public struct HttpServiceConfigSslParam
        {
            public int SslHashLength;
            public IntPtr pSslHash;
            public Guid AppId;

            /// <summary>
            /// The store and CTL names are PWSTR pointers in the native struct, so the managed
            /// layout has the native size read by PtrToStructure.
            /// </summary>
            public IntPtr pSslCertStoreName;

            public int DefaultCertCheckMode;
            public int DefaultRevocationFreshnessTime;
            public int DefaultRevocationUrlRetrievalTimeout;
            public IntPtr pDefaultSslCtlIdentifier;
            public IntPtr pDefaultSslCtlStoreName;
            public int DefaultFlags;
        }

        /// <summary>
        /// dwToken is left at zero for exact queries.
        /// </summary>
        public struct HttpServiceConfigSslQuery
        {
            public HttpServiceConfigQueryType QueryDesc;
            public HttpServiceConfigSslKey KeyDesc;
            public uint dwToken;
        }

        /// <summary>
        /// A key followed by its parameters. It is the output of the query and, with only the key
        /// set, the input to the delete.
        /// </summary>
        public struct HttpServiceConfigSslSet
        {
            public HttpServiceConfigSslKey KeyDesc;
            public HttpServiceConfigSslParam ParamDesc;
        }

        /// <summary>
        /// Each function returns a Win32 error code directly, which the callers compare with
        /// NO_ERROR.
        /// </summary>
        [DllImport("httpapi.dll", SetLastError = true)]
        public static extern uint HttpInitialize(HttpApiVersion version, uint flags, IntPtr reserved);


        [DllImport("httpapi.dll", SetLastError = true)]
        public static extern uint HttpTerminate(uint flags, IntPtr reserved);


        [DllImport("httpapi.dll", SetLastError = true)]
        public static extern uint HttpDeleteServiceConfiguration(IntPtr serviceHandle, HttpServiceConfigId configId, IntPtr configInformation, int configInformationLength, IntPtr overlapped);


        [DllImport("httpapi.dll", SetLastError = true)]
        public static extern uint HttpQueryServiceConfiguration(IntPtr serviceHandle, HttpServiceConfigId configId, IntPtr input, int inputLength, IntPtr output, int outputLength, out int returnLength, IntPtr overLapped);
    }
}
