/*
 * Reads the X.509 basic constraints extension of a certificate to tell whether it is marked as a
 * certificate authority and what path length limit it sets. Both methods act on the first
 * extension carrying the basic constraints OID. If no such extension exists they return false or
 * null. A CryptographicException is logged as a warning and gives the same negative answer.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Telvonex.Core.Logging;

namespace CA.Core.Certificates;

public static class CertificateCAService
{
    private const string BasicConstraintOid = "2.5.29.19";

    public static bool HasCertificateAuthorityExtension(X509Certificate2 certificate)
    {
        try
        {
            foreach (var extension in certificate.Extensions)
            {
                if (extension.Oid!.Value == BasicConstraintOid)
                {
                    return ((X509BasicConstraintsExtension)extension).CertificateAuthority;
                }
            }

            return false;
        }
        catch (CryptographicException ex)
        {
            Log.Warn($"Failed to check if valid CA: {ex}");
            return false;
        }
    }

    public static int? GetPathLengthOrNull(X509Certificate2 certificate)
    {
        try
        {
            foreach (var extension in certificate.Extensions)
            {
                if (extension.Oid!.Value == BasicConstraintOid)
                {
                    var basicConstraints = (X509BasicConstraintsExtension)extension;
                    // Null comes back both when the extension sets no limit and when the extension
                    // is missing, so callers cannot tell those cases apart.
                    return basicConstraints.HasPathLengthConstraint ? basicConstraints.PathLengthConstraint : null;
                }
            }

            return null;
        }
        catch (CryptographicException ex)
        {
            Log.Warn($"Failed to get path length: {ex}");
            return null;
        }
    }
}
