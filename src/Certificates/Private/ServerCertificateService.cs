/*
 * Caches the server certificate chains from IServerCertificateFileSystemService, so each is loaded
 * at most once per instance, on first request. The chain with private key and the public chain are
 * cached separately, so each one reads the certificate file on its own first use.
 */
using System;
using Telvonex.Core.DependencyInjection;
using Telvonex.Core.Logging;

namespace CA.Core.Certificates.Private
{
    [SingleInstance]
    internal sealed class ServerCertificateService : IServerCertificateService
    {
        private readonly Lazy<CertificateChain> serverCertificatesWithPrivateKey;
        private readonly Lazy<CertificateChain> publicServerCertificate;

        public ServerCertificateService(IServerCertificateFileSystemService serverCertificateFileSystemService)
        {
            // Lazy with a factory runs it thread-safely and caches any exception it throws, so a
            // failed load is rethrown on every later call rather than retried.
            serverCertificatesWithPrivateKey = new Lazy<CertificateChain>(() => InitCertificate(serverCertificateFileSystemService));
            publicServerCertificate = new Lazy<CertificateChain>(serverCertificateFileSystemService.GetPublicServerCertificates);
        }

        public CertificateChain GetServerCertificatesWithPrivateKey()
        {
            return serverCertificatesWithPrivateKey.Value;
        }

        public CertificateChain GetPublicServerCertificates()
        {
            return publicServerCertificate.Value;
        }

        private static CertificateChain InitCertificate(IServerCertificateFileSystemService serverCertificateFileSystemService)
        {
            var certificateChain = serverCertificateFileSystemService.GetServerCertificatesWithPrivateKey();
            Log.Info($"Using server certificate with {certificateChain.IntermediateCertificates.Count} intermediate CAs, " +
                     $"thumbprint '{certificateChain.LeafCertificate.Thumbprint}' " +
                     $"and subject name '{certificateChain.LeafCertificate.Subject}'");
            return certificateChain;
        }
    }
}
