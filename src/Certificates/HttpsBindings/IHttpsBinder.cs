/*
 * Contract for reading and removing the HTTPS certificate binding of an IP endpoint; the two
 * lookups may return null.
 */
using System.Net;
using System.Security.Cryptography.X509Certificates;
using JetBrains.Annotations;

namespace CA.Core.Certificates.HttpsBindings
{
    public interface IHttpsBinder
    {
        bool TryUnbindCertificate(IPEndPoint ipEndPoint);
        [CanBeNull]
        string GetBoundCertificateThumbprintOrDefault(IPEndPoint ipEndPoint);
        [CanBeNull]
        X509Certificate2 GetBoundPublicCertificateOrDefault(IPEndPoint ipEndPoint);
    }
}
