using System;
using System.Security.Cryptography.X509Certificates;

namespace CA.Core.Certificates;

/// <summary>
/// Wraps an X509 store behind an interface whose members mirror X509Store; it is IDisposable, so
/// callers dispose it.
/// </summary>
public interface IX509StoreWrapper : IDisposable
{
    X509Certificate2Collection Certificates { get; }

    void Open(OpenFlags openFlags);
    void Add(X509Certificate2 certificate);
    void RemoveRange(X509Certificate2Collection certificates);
    void Remove(X509Certificate2 certificate);
}
