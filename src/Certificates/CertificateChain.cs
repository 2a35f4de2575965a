/*
 * Holds a leaf certificate with its intermediate certificates and owns all of them, so disposing
 * the chain disposes every certificate in it. The leaf-only constructor supplies an empty
 * intermediate list.
 */
using System.Diagnostics.CodeAnalysis;
using System.Security.Cryptography.X509Certificates;
using Telvonex.Core.Logging;

namespace CA.Core.Certificates;

public sealed class CertificateChain : IDisposable
{
    public CertificateChain([NotNull] IReadOnlyList<X509Certificate2> intermediateCertificates, [NotNull] X509Certificate2 leafCertificate)
    {
        // The list reference is kept exactly as passed in, without copying it.
        IntermediateCertificates = intermediateCertificates;
        LeafCertificate = leafCertificate;
    }

    public CertificateChain([NotNull] X509Certificate2 leafCertificate)
        : this(new List<X509Certificate2>(), leafCertificate)
    {
    }

    [NotNull]
    public IReadOnlyList<X509Certificate2> IntermediateCertificates { get; }

    [NotNull]
    public X509Certificate2 LeafCertificate { get; }

    [NotNull]
    public IEnumerable<X509Certificate2> AllCertificates => new[] { LeafCertificate }.Concat(IntermediateCertificates);

    public void LogCertificateChain(string message)
    {
        foreach (var certificate in AllCertificates)
        {
            Log.Info($"{message} {certificate.Thumbprint}");
        }
    }

    public void Dispose()
    {
        LeafCertificate.Dispose();
        foreach (var cert in IntermediateCertificates)
        {
            cert.Dispose();
        }
    }
}
