using System;
using System.Globalization;
using CA.Core.Net;

namespace CA.Core.Text.FormattingTools
{
    /// <summary>
    /// This static class contains formatting to help with standard link creation in message boxes. Most link format are
    /// a combination of ip and port.
    /// </summary>
    public static class HyperLinkFormat
    {
        private const int DefaultCameraPort = 80;
        private const int DefaultHttpsPort = 443;
        private const int NoCameraPort = -1;

        /// <summary>
        /// Output format is for VAPIX and contains ip and port. Output follows this pattern http://{ip}:{port}/operator/basic.shtml
        /// </summary>
        public static string VapixLinkAddress(string address, int port)
        {
            // Invariant culture keeps the port free of group separators, so 8080 never becomes
            // 8,080 in the link.
            return string.Format(CultureInfo.InvariantCulture, "http://{0}:{1}/operator/basic.shtml", address, port);
        }

        /// <summary>
        /// Output format is for ONVIF and contains ip and port. Output follows this pattern http://{ip}:{port}
        /// </summary>
        public static string OnvifLinkAddress(string address, int port)
        {
            return string.Format(CultureInfo.InvariantCulture, "http://{0}:{1}", address, port);
        }

        /// <summary>
        /// Output format is a generic device link. Output follows this pattern http://{ip}:{port}
        /// </summary>
        public static string GenericDeviceLinkAddress(string address)
        {
            Uri deviceUri;

            if (Uri.TryCreate(address, UriKind.Absolute, out deviceUri))
            {
                return string.Format(CultureInfo.InvariantCulture, "http://{0}:{1}", deviceUri.Host, deviceUri.Port);
            }
            else
            {
                // Input that is not an absolute URI, such as a bare IP, is returned unchanged
                // without adding a scheme.
                return address;
            }
        }

        /// <summary>
        /// Output format is a generic link name. Output follows this pattern {ip}:{port}
        /// </summary>
        public static string LinkName(string address, int port, bool isHttpsEnabled = false)
        {
            if (string.IsNullOrWhiteSpace(address))
            {
                return string.Empty;
            }

            // The address alone is returned when the port is the default for the chosen scheme,
            // when no port is known, or when the address is already a URI, so a port is never
            // appended twice or shown needlessly.
            if (!isHttpsEnabled && port == DefaultCameraPort
                    || isHttpsEnabled && port == DefaultHttpsPort
                    || port == NoCameraPort
                    || UriHelper.IsUri(address))
            {
                return address;
            }

            // Unlike the links, the name uses the current culture for the port.
            return StringFormat.CurrentCulture("{0}:{1}", address, port);
        }
    }
}
