/*
 * Exposes the X509 store operations used here (open, add, remove and enumerate) behind a
 * disposable interface.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace CA.Core.Certificates.Private
{
    internal interface IX509StoreWrapper:IDisposable
    {
        X509Certificate2Collection Certificates { get; }
        void Open(OpenFlags openFlags);
        void Add(X509Certificate2 certificate);
        void RemoveRange(X509Certificate2Collection certificate);
        void Remove(X509Certificate2 certificate);
    }
}
