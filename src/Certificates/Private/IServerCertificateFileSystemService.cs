/*
 * Prepares the server certificate folder, writes a chain with its key, and reads the chain back
 * with or without the private key.
 */
using System.Security.Cryptography.X509Certificates;

namespace CA.Core.Certificates.Private
{
    internal interface IServerCertificateFileSystemService
    {
        void CreateOrUpdateCertificateFolder();
        void WriteCertificateAndKeyToFile(CertificateChain certificateChain);
        CertificateChain GetServerCertificatesWithPrivateKey();
        CertificateChain GetPublicServerCertificates();
    }
}
