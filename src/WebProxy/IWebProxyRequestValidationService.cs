/*
 * Single-instance service contract that validates a raw request byte array.
 */
#nullable enable

using Telvonex.Core.DependencyInjection;

namespace CA.Core.WebProxy
{
    [SingleInstance]
    public interface IWebProxyRequestValidationService
    {
        void ValidateRequest(byte[] request);
    }
}
