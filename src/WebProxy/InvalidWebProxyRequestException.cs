/*
 * Exception that carries a WebProxyRequestErrorCode next to the usual message and inner exception,
 * so a handler can branch on the code. Every constructor sets the code.
 */
namespace CA.Core.WebProxy;

public class InvalidWebProxyRequestException : Exception
{
    public WebProxyRequestErrorCode WebProxyRequestErrorCode { get; }

    public InvalidWebProxyRequestException(WebProxyRequestErrorCode webProxyRequestErrorCode)
    {
        WebProxyRequestErrorCode = webProxyRequestErrorCode;
    }

    public InvalidWebProxyRequestException(string message, WebProxyRequestErrorCode webProxyRequestErrorCode) : base(message)
    {
        WebProxyRequestErrorCode = webProxyRequestErrorCode;
    }

    public InvalidWebProxyRequestException(string message, WebProxyRequestErrorCode webProxyRequestErrorCode, Exception inner) : base(message, inner)
    {
        WebProxyRequestErrorCode = webProxyRequestErrorCode;
    }
}
