/*
 * Describes a proxied message that is either a request or a response and has a protocol. Method,
 * RelativePath, ResponseStatus and Body are nullable. Headers support typed lookup, adding with
 * optional overwrite, and removal, and GetByteArray returns the message as bytes.
 */
#nullable enable

using System.Collections.Generic;

namespace CA.Core.WebProxy
{
    public interface IWebProxyMessage
    {
        bool IsRequest { get; }

        WebProxyMessageProtocol Protocol { get; }

        string? Method { get; }

        string? RelativePath { get; }

        string? ResponseStatus { get; }

        byte[]? Body { get; }

        bool TryGetHeaderValue<T>(string name, out T? headerValue);

        IReadOnlyList<T>? TryGetHeaderValues<T>(string name);

        void AddHeader(string name, string value, bool overwrite = false);

        void RemoveHeader(string name);

        byte[] GetByteArray();
    }
}
