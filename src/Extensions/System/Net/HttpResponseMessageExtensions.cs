/*
 * Reads a response body as text by decoding it as UTF-8. If that decoding throws
 * DecoderFallbackException, it logs a warning and decodes the same bytes again with a lenient
 * UTF-8 encoding.
 */
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.Core.Contracts;
using Telvonex.Core.Logging;

namespace CA.Core.Extensions.System.Net;

public static class HttpResponseMessageExtensions
{
    public static async Task<string> SafeReadResponseAsync(this HttpResponseMessage response, CancellationToken ct = default)
    {
        Parameter.RequiresNotNull(response.Content);
        // The whole body is buffered as bytes first so the fallback path can decode it a second
        // time without reading the content again.
        var responseBytes = await response.Content.ReadAsByteArrayAsync(ct);

        try
        {
            return Encoding.UTF8.GetString(responseBytes);
        }
        catch (DecoderFallbackException ex)
        {
            // With throwOnInvalidBytes false, invalid sequences decode to replacement characters
            // instead of throwing.
            var encoding = new UTF8Encoding(encoderShouldEmitUTF8Identifier: false, throwOnInvalidBytes: false);
            Log.Warn("Invalid UTF-8 encountered in response. Using fallback encoding. {0}", ex.Message);
            return encoding.GetString(responseBytes);
        }
    }
}
