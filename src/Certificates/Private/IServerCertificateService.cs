/*
 * Supplies the server certificate chain, with or without the leaf's private key.
 */
namespace CA.Core.Certificates.Private
{
    interface IServerCertificateService
    {
        CertificateChain GetServerCertificatesWithPrivateKey();
        CertificateChain GetPublicServerCertificates();
    }
}
