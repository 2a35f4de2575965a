/*
 * Protocols a proxied message can carry; Unknown is the zero value and so the default.
 */
#nullable enable

namespace CA.Core.WebProxy
{
    public enum WebProxyMessageProtocol
    {
        Unknown,
        Http,
        Rtsp,
    }
}
