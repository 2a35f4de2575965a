/*
 * Stores and reads the server certificate as PEM files at the paths from ICertificateLocations.
 * Writing delegates to ICertificateFileWriter, which writes the chain to the certificate file and
 * the leaf key to the key file. Reading splits the certificate file into base64 blocks: the first
 * block is the leaf and the rest are intermediates. The private-key variant loads the key with
 * BouncyCastle and attaches it to a copy of the leaf; only RSA keys can be attached.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Telvonex.Core.Logging;
using CA.Core.FileSystem;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;

namespace CA.Core.Certificates.Private
{
    public class ServerCertificateFileSystemService : IServerCertificateFileSystemService
    {
        /// <summary>
        /// Markers used to split PEM text into blocks; CreateCertificate strips them again from
        /// each block.
        /// </summary>
        private static readonly string CertificateBegin = "-----BEGIN CERTIFICATE-----";
        private static readonly string CertificateEnd = "-----END CERTIFICATE-----";

        private readonly IFileSystemService fileSystemService;
        private readonly ICertificateLocations certificateLocations;
        private readonly ICertificateFileWriter certificateFileWriter;

        public ServerCertificateFileSystemService(IFileSystemService fileSystemService, ICertificateLocations certificateLocations, ICertificateFileWriter certificateFileWriter)
        {
            this.fileSystemService = fileSystemService;
            this.certificateLocations = certificateLocations;
            this.certificateFileWriter = certificateFileWriter;
        }

        public void CreateOrUpdateCertificateFolder()
        {
            var certificateFolder = certificateLocations.CertificateFolder;
            Log.Info($"Ensuring {certificateFolder} is admin protected");
            fileSystemService.CreateOrUpdateDirectoryWithAdminSecurity(certificateFolder);
        }

        public void WriteCertificateAndKeyToFile(CertificateChain certificateChain)
        {
            Log.Info($@"Writing certificates to {certificateLocations.CertificateFolder}");
            certificateChain.LogCertificateChain("Writing certificate to file");
            certificateFileWriter.WritePemCertificate(certificateChain, certificateLocations.ServerCertificateFile);
            certificateFileWriter.WritePemPrivateKey(certificateChain.LeafCertificate, certificateLocations.ServerCertificateKey);
        }

        public CertificateChain GetServerCertificatesWithPrivateKey()
        {
            var serverCertificateKeyPath = certificateLocations.ServerCertificateKey;
            Log.Info($"Retrieving server certificate key from {serverCertificateKeyPath}");
            // The key file is read before the certificate file, so a missing or unsupported key
            // fails before the chain is parsed.
            var privateKey = LoadPrivateKeyFromPem(serverCertificateKeyPath);

            var certificateChain = GetPublicServerCertificates();

            var certificate = CombineCertificateWithPrivateKey(certificateChain.LeafCertificate, privateKey);
            Log.Info("Combined leaf certificate " + certificate.Thumbprint + " with private key " + serverCertificateKeyPath);
            // Intermediates are passed through unchanged; only the leaf is replaced by the copy
            // that carries the key.
            return new CertificateChain(certificateChain.IntermediateCertificates, certificate);
        }

        public CertificateChain GetPublicServerCertificates()
        {
            var certificatePath = certificateLocations.ServerCertificateFile;
            Log.Debug($"Loading server certificate from {certificatePath}");
            var certificateChain = LoadCertificateFromPem(certificateLocations.ServerCertificateFile);
            certificateChain.LogCertificateChain("Retrieved certificate");
            return certificateChain;
        }

        private static CertificateChain LoadCertificateFromPem(string certificatePath)
        {
            var pemContent = File.ReadAllText(certificatePath).Trim();

            // Splitting on both markers leaves the base64 bodies plus blank separators, which are
            // dropped; any other text between blocks becomes a part and fails to decode.
            var parts = pemContent.Split(new[] {CertificateBegin ,CertificateEnd}, StringSplitOptions.RemoveEmptyEntries)
                .Where(s => !string.IsNullOrWhiteSpace(s)).ToList();

            var certificateParts = new List<X509Certificate2>();

            for (var i = 0; i < parts.Count; i++)
            {
                var part = parts[i];
                try
                {
                    var certificate = CreateCertificate(part);
                    certificateParts.Add(certificate);
                }
                catch (Exception e) when (e.IsNotFatal())
                {
                    // The index is zero-based, and the message gives the part's length, not its
                    // content.
                    throw new ReadCertificateException($"Failed to read certificate #{i} ({part.Length} characters) from {certificatePath}", e);
                }
            }

            // File order decides roles: with blocks leaf, intermediate, root, the first becomes
            // the leaf and the other two the intermediates. A file with no blocks makes First
            // throw InvalidOperationException.
            var leafCert = certificateParts.First();
            return new CertificateChain(certificateParts.Skip(1).ToList(), leafCert);
        }

        private static X509Certificate2 CreateCertificate(string cert)
        {
            // Line breaks inside the body need no removal, because Convert.FromBase64String
            // ignores whitespace.
            return new X509Certificate2(Convert.FromBase64String(cert.Replace(CertificateBegin, string.Empty, StringComparison.Ordinal).Replace(CertificateEnd, string.Empty, StringComparison.Ordinal).Trim()));
        }

        private static AsymmetricKeyParameter LoadPrivateKeyFromPem(string privateKeyPath)
        {
            using (var privateKeyReader = File.OpenText(privateKeyPath))
            {
                // Only the first PEM object is read; a key pair yields its private half, and a
                // bare key parameter is returned as is.
                var pemObject = new PemReader(privateKeyReader).ReadObject();
                var pair = pemObject as AsymmetricCipherKeyPair;
                if (pair != null)
                    return pair.Private;
                var parameter = pemObject as AsymmetricKeyParameter;
                if (parameter != null)
                {
                    return parameter;
                }

                Log.Warn($"Unable to load private key from file path {privateKeyPath}");
                throw new NotSupportedException("Unsupported private key");
            }
        }

        private static X509Certificate2 CombineCertificateWithPrivateKey(X509Certificate2 certificate, AsymmetricKeyParameter privateKey)
        {
            // Only RSA private keys in CRT form are converted; any other key type throws
            // NotSupportedException after a warning.
            if (privateKey is RsaPrivateCrtKeyParameters rsaPrivateKey)
            {
                var rsa = DotNetUtilities.ToRSA(rsaPrivateKey);
                // CopyWithPrivateKey returns a new certificate instance and leaves the loaded
                // public certificate without a key.
                return certificate.CopyWithPrivateKey(rsa);
            }

            Log.Warn($"Unable to combine certificate {certificate.Thumbprint} with a private key.");
            throw new NotSupportedException("Unsupported key type.");
        }
    }
}
