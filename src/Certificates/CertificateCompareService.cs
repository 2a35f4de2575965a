/*
 * Decides whether two certificates are the same by comparing their thumbprints ordinally, given
 * either certificate objects or raw encoded bytes.
 */
using System.Security.Cryptography.X509Certificates;

namespace CA.Core.Certificates;

public static class CertificateCompareService
{
    public static bool AreEqual(X509Certificate2? cert1, X509Certificate2? cert2)
    {
        // Two null certificates compare equal, because both thumbprints are null.
        return string.Equals(cert1?.Thumbprint, cert2?.Thumbprint, StringComparison.Ordinal);
    }

    public static bool AreEqual(byte[]? rawCertificate1, byte[]? rawCertificate2)
    {
        // Null or empty input gives false, even when both sides are empty.
        if (rawCertificate1 is null || rawCertificate1.Length == 0 || rawCertificate2 is null || rawCertificate2.Length == 0)
        {
            return false;
        }

        using var cert1 = new X509Certificate2(rawCertificate1);
        using var cert2 = new X509Certificate2(rawCertificate2);
        return AreEqual(cert1, cert2);
    }
}
