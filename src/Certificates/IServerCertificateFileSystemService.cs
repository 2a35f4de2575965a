/*
 * Creates the certificate folder, writes a chain and key to it, and reads chains back.
 */
namespace CA.Core.Certificates;

public interface IServerCertificateFileSystemService
{
    void CreateOrUpdateCertificateFolder();
    void WriteCertificateAndKeyToFile(CertificateChain certificateChain);
    CertificateChain GetServerCertificatesWithPrivateKey();
    CertificateChain GetPublicServerCertificates();
}
