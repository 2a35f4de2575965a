/*
 * Builds HTTPS operator-page addresses and display names for a device. The port is left out of the
 * address when it is 0, and out of the name when it is 80.
 */
using System.Globalization;

namespace CA.Core.Text.FormattingTools
{
    public static class SecureAddressLinkFormat
    {
        private const int DefaultCameraPort = 80;

        public static string LinkAddress(string address, int port = 0)
        {
            if (port == 0)
            {
                return string.Format(CultureInfo.CurrentCulture, "https://{0}/operator/basic.shtml", address);
            }

            return string.Format(CultureInfo.CurrentCulture, "https://{0}:{1}/operator/basic.shtml", address, port);
        }

        public static string LinkName(string address, int port = DefaultCameraPort)
        {
            if (string.IsNullOrWhiteSpace(address))
            {
                return string.Empty;
            }

            if (port == DefaultCameraPort)
            {
                return address;
            }

            return StringFormat.InvariantCulture("{0}:{1}", address, port);
        }
    }
}
