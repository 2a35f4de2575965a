/*
 * Request error codes whose Description attributes hold the HTTP status text to report.
 */
using System.ComponentModel;

namespace CA.Core.WebProxy
{
    public enum WebProxyRequestErrorCode
    {
        [Description("414 URI Too Long")]
        TooLongUri,

        [Description("431 Request Header Fields Too Large")]
        TooLongHeaderField,
    }
}
