/*
 * Proxy connection error codes whose Description attributes hold status text for resolve and
 * connect failures.
 */
using System.ComponentModel;

namespace CA.Core.WebProxy.TcpConnection
{
    public enum ErrorCode
    {
        [Description("556 Web Proxy Failed To Resolve")]
        FailedToResolve,

        [Description("557 Web Proxy Failed To Connect")]
        FailedToConnect,
    }
}
