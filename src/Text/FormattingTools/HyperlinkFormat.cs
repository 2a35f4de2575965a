/*
 * Builds device link addresses and link text from an address string and a port. VapixLinkAddress
 * and OnvifLinkAddress paste host and port into fixed http or https patterns. The other methods
 * parse the address with Uri or UriBuilder and set the port; on failure they log and return either
 * the input or an empty string.
 */
using System;
using System.Globalization;
using Telvonex.Core.Logging;
using CA.Core.Net;

namespace CA.Core.Text.FormattingTools
{
    public static class HyperlinkFormat
    {
        public static string VapixLinkAddress(string address, int port, bool isHttps)
        {
            string format = GetVapixAddressFormat(isHttps);
            return string.Format(CultureInfo.InvariantCulture, format, address, port);
        }

        public static string OnvifLinkAddress(string address, int port)
        {
            return string.Format(CultureInfo.InvariantCulture, "http://{0}:{1}", address, port);
        }

        public static string GenericDeviceLinkAddress(string address)
        {
            if (Uri.TryCreate(address, UriKind.Absolute, out var deviceAddressUri))
            {
                return string.Format(CultureInfo.InvariantCulture, "http://{0}:{1}",
                    deviceAddressUri.Host, deviceAddressUri.Port);
            }

            return string.Format(CultureInfo.InvariantCulture, "http://{0}", address);
        }

        public static string MediaUriDeviceLinkAddress(string address, int port)
        {
            if (string.IsNullOrEmpty(address))
            {
                return string.Empty;
            }

            try
            {
                var builder = new UriBuilder(address);
                int defaultPort = builder.Scheme == UriHelper.RtspScheme ? UriHelper.DefaultRtspPort : 80;
                // When port is UriHelper.NoPort, only an rtsp scheme gets
                // UriHelper.DefaultRtspPort and other schemes get 80; AbsoluteUri then omits a
                // port equal to the scheme default.
                builder.Port = (port == UriHelper.NoPort ? defaultPort : port);
                return builder.Uri.AbsoluteUri;
            }
            catch (UriFormatException e)
            {
                Log.Info($"Could not create uri from {address}: {e}");
                return string.Empty;
            }
        }

        /// <summary>
        /// Addresses with an http, https or rtsp scheme are rebuilt with the port. A bare host gets
        /// ":port" unless the port is the protocol default or UriHelper.NoPort, e.g. ("cam", 8080)
        /// gives "cam:8080" and ("cam", 80) gives "cam".
        /// </summary>
        public static string LinkName(string address, int port, bool isHttpsEnabled = false)
        {
            if (string.IsNullOrWhiteSpace(address))
            {
                return string.Empty;
            }

            if (UriHelper.HasScheme(address, "http", "https", "rtsp"))
            {
                var uriBuilder = new UriBuilder(address);
                try
                {
                    // UriBuilder.Port rejects values below -1 or above 65535, and the address is
                    // then returned unchanged.
                    uriBuilder.Port = port;
                }
                catch (ArgumentOutOfRangeException e)
                {
                    Log.Debug($"Port is out of range: {e}");

                    return address;
                }

                return uriBuilder.Uri.AbsoluteUri;
            }

            if ((!isHttpsEnabled && port == 80) || (isHttpsEnabled && port == 443) || port == UriHelper.NoPort)
            {
                return address;
            }

            return StringFormat.CurrentCulture("{0}:{1}", address, port);
        }

        public static string GetWebAddressFormat(string scheme, string address, int port)
        {
            if (string.IsNullOrEmpty(address))
            {
                return string.Empty;
            }

            if (port <= 0)
            {
                return address;
            }

            try
            {
                return new UriBuilder(address)
                {
                    Port = port,
                    Scheme = scheme,
                }.Uri.AbsoluteUri;
            }
            catch (UriFormatException e)
            {
                Log.Debug($"Could not build uri: {e}");
                return address;
            }
        }

        private static string GetVapixAddressFormat(bool isHttps)
        {
            return isHttps ? "https://{0}:{1}/operator/basic.shtml" : "http://{0}:{1}/operator/basic.shtml";
        }
    }
}
