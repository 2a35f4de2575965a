using System;
using System.Net;

namespace CA.Core.Common
{
    /// <summary>
    /// Reads the system's proxy settings (Internet Options on Windows, the http_proxy setting on Mono).
    /// </summary>
    public static class ProxyHelper
    {
        private static readonly Uri ProbeUri = new Uri("http://www.vendor.example");

        /// <summary>
        /// Gets the proxy that Internet Options give for HTTP addresses, or null when they go direct.
        /// </summary>
        public static Uri GetIeHttpProxyUri()
        {
            var proxy = WebRequest.GetSystemWebProxy();
            if (proxy.IsBypassed(ProbeUri))
            {
                return null;
            }

            var proxyUri = proxy.GetProxy(ProbeUri);
            return proxyUri == null || proxyUri == ProbeUri ? null : proxyUri;
        }
    }
}
