/*
 * Writes certificates to disk as PFX with private key, as PEM certificates (a single one or a
 * chain) or as a PEM private key.
 */
using System.Security.Cryptography.X509Certificates;

namespace CA.Core.Certificates;

public interface ICertificateFileWriter
{
    void WritePfxWithPrivateKey(X509Certificate2 certificate, string destinationPath);
    
    void WritePemCertificate(X509Certificate2 certificate, string path);

    void WritePemCertificate(CertificateChain certificateChain, string path);

    void WritePemPrivateKey(X509Certificate2 certificate, string path);
}
