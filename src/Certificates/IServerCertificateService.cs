/*
 * Returns the server certificate chain, with or without private key.
 */
namespace CA.Core.Certificates
{
    public interface IServerCertificateService
    {
        CertificateChain GetServerCertificatesWithPrivateKey();
        CertificateChain GetPublicServerCertificates();
    }
}
