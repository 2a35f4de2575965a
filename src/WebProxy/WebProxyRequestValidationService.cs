/*
 * Checks whether a received request buffer contains the end of its first line and the end of its
 * header block, and throws InvalidWebProxyRequestException when either is missing. Buffers that
 * are empty, or that do not start with a known HTTP or RTSP method followed by a space, pass
 * without further checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Telvonex.Core.DependencyInjection;
using CA.Core.WebProxy;

namespace CA.Core.WebProxy
{
    [SingleInstance]
    public class WebProxyRequestValidationService : IWebProxyRequestValidationService
    {
        private readonly List<string> knownMethods = ["GET", "HEAD", "POST", "PUT", "DELETE", "CONNECT", "OPTIONS", "TRACE", "PATCH", "DESCRIBE", "SETUP", "PLAY", "PAUSE", "RECORD", "ANNOUNCE", "TEARDOWN", "GET_PARAMETER", "SET_PARAMETER", "REDIRECT"];
        private const string RowBreak = "\r\n";
        private const string DoubleRowBreak = "\r\n\r\n";

        public void ValidateRequest(byte[] request)
        {
            if (request.Length < 1)
            {
                return;
            }
            
            var decodedRequest = Encoding.ASCII.GetString(request);
            
            if (string.IsNullOrEmpty(decodedRequest))
            {
                return;
            }
            
            // The method match ignores case and needs the trailing space, so "GETX /" is not
            // treated as a request and passes unchecked.
            if (!knownMethods.Any(method => decodedRequest.StartsWith($"{method} ", true, System.Globalization.CultureInfo.InvariantCulture)))
            {
                return;
            }

            // No CRLF at all means the request line does not end within this buffer, which is
            // reported as an overlong URI.
            if (!decodedRequest.Contains(RowBreak, StringComparison.Ordinal))
            {
                throw new InvalidWebProxyRequestException("Web proxy received request with invalid URI length.", WebProxyRequestErrorCode.TooLongUri);
            }

            // A CRLF without a blank line means the header block does not end within this buffer.
            // For example, "GET / HTTP/1.1\r\nHost: a" throws TooLongHeaderField.
            if (!decodedRequest.Contains(DoubleRowBreak, StringComparison.Ordinal))
            {
                throw new InvalidWebProxyRequestException("Web proxy received request with invalid header fields length.", WebProxyRequestErrorCode.TooLongHeaderField);
            }
        }
    }
}
