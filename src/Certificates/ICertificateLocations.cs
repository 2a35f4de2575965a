/*
 * Exposes the folder and file paths for the certificate authority, server certificate and key, and
 * license signing certificate.
 */
namespace CA.Core.Certificates
{
    public interface ICertificateLocations
    {
        string CertificateFolder { get; }
        string CertificateAuthorityFile { get; }
        string ServerCertificateFile { get; }
        string ServerCertificateKey { get; }
        string LicenseSystemPayloadSigningCertificateFile { get; }
    }
}
