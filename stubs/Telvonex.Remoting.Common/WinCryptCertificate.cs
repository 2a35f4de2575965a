// Stand-in for the outside Telvonex.Remoting.Common.WinCryptCertificate: makes a self-signed RSA
// certificate with subject alternative names and hands it back as PFX bytes. The work is handed on
// to BouncyCastle; the PFX uses the legacy PKCS#12 encryption that Mono reads.
using System.IO;
using System.Net;

using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace Telvonex.Remoting.Common
{
    public static class WinCryptCertificate
    {
        private const int KeySize = 2048;

        /// <summary>
        /// Makes a self-signed certificate for <paramref name="x500Name"/>, valid from
        /// <paramref name="startUtc"/> to <paramref name="endUtc"/>, for server and client
        /// authentication, with an IP address or DNS name entry for each of <paramref name="sans"/>.
        /// Returns it with its private key as PFX bytes under <paramref name="password"/> (null: empty).
        /// </summary>
        public static byte[] CreateSelfSignCertificatePfx(string x500Name, DateTime startUtc, DateTime endUtc, string password = null, IList<EndPoint> sans = null)
        {
            var random = new SecureRandom();
            var keyPairGenerator = new RsaKeyPairGenerator();
            keyPairGenerator.Init(new KeyGenerationParameters(random, KeySize));
            AsymmetricCipherKeyPair keyPair = keyPairGenerator.GenerateKeyPair();

            var name = new X509Name(x500Name);
            var generator = new X509V3CertificateGenerator();
            generator.SetSerialNumber(new BigInteger(63, random).Add(BigInteger.One));
            generator.SetIssuerDN(name);
            generator.SetSubjectDN(name);
            generator.SetNotBefore(startUtc);
            generator.SetNotAfter(endUtc);
            generator.SetPublicKey(keyPair.Public);
            generator.AddExtension(X509Extensions.BasicConstraints, true, new BasicConstraints(false));
            generator.AddExtension(X509Extensions.KeyUsage, true, new KeyUsage(KeyUsage.DigitalSignature | KeyUsage.KeyEncipherment));
            generator.AddExtension(X509Extensions.ExtendedKeyUsage, false, new ExtendedKeyUsage(KeyPurposeID.IdKPServerAuth, KeyPurposeID.IdKPClientAuth));

            var names = (sans ?? new List<EndPoint>()).Select(ToGeneralName).Where(n => n != null).ToArray();
            if (names.Length > 0)
            {
                generator.AddExtension(X509Extensions.SubjectAlternativeName, false, new GeneralNames(names));
            }

            var certificate = generator.Generate(new Asn1SignatureFactory("SHA256WITHRSA", keyPair.Private, random));

            var store = new Pkcs12StoreBuilder().Build();
            var certificateEntry = new X509CertificateEntry(certificate);
            store.SetCertificateEntry(x500Name, certificateEntry);
            store.SetKeyEntry(x500Name, new AsymmetricKeyEntry(keyPair.Private), new[] { certificateEntry });

            using var pfx = new MemoryStream();
            store.Save(pfx, (password ?? string.Empty).ToCharArray(), random);
            return pfx.ToArray();
        }

        private static GeneralName ToGeneralName(EndPoint endPoint)
        {
            switch (endPoint)
            {
                case IPEndPoint ipEndPoint:
                    return new GeneralName(GeneralName.IPAddress, ipEndPoint.Address.ToString());
                case DnsEndPoint dnsEndPoint:
                    return new GeneralName(GeneralName.DnsName, dnsEndPoint.Host);
                default:
                    return null;
            }
        }
    }
}
