namespace CA.Core.Tests
{
    using System.IO;
    using System.Net;
    using System.Runtime.InteropServices;
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;
    using System.Threading;

    using CA.Core.Certificates;
    using CA.Core.Certificates.HttpsBindings;
    using CA.Core.Certificates.Private;
    using CA.Core.Net;
    using CA.Core.OS;
    using CA.Core.Tests.Host;

    using Org.BouncyCastle.Asn1.X509;
    using Org.BouncyCastle.Crypto;
    using Org.BouncyCastle.Crypto.Generators;
    using Org.BouncyCastle.Crypto.Operators;
    using Org.BouncyCastle.Crypto.Parameters;
    using Org.BouncyCastle.Math;
    using Org.BouncyCastle.Pkcs;
    using Org.BouncyCastle.Security;
    using Org.BouncyCastle.X509;
    using Org.BouncyCastle.X509.Extension;

    using WindowsClientApi.DeviceHandling.Devices;

    using Xunit;

    /// <summary>
    /// Store tests use Mono's LocalMachine store under unique subject names and remove what they add.
    /// </summary>
    [Collection("server certificate folder")] // shares the server certificate folder with REPORT-1
    public class CertificateTests
    {
        private static readonly SecureRandom Random = new SecureRandom();

        [Fact]
        public void CERT_1_ChecksUploadedCertificateFiles()
        {
            var service = TestHost.Resolve<ICreateCertificateService>();
            using var ca = MakeCertificate("CN=CA.Core test upload CA", true);
            using var leaf = MakeCertificate("CN=CA.Core test upload leaf", false, ca);
            var caFile = new CertificateToBeInstalled("ca.cer", ca.Export(X509ContentType.Cert), CertificateType.CA);
            var leafPfx = leaf.Export(X509ContentType.Pfx, "secret");

            Assert.Equal(PreInstallCertificateStatus.Ok, service.CreateCertificate(caFile).Status);
            Assert.Equal(PreInstallCertificateStatus.InvalidCA, service.CreateCertificate(new CertificateToBeInstalled("leaf.pfx", leafPfx, CertificateType.CA, "secret")).Status);

            var results = service.CreateCertificates(
                new[]
                {
                    caFile,
                    caFile,
                    new CertificateToBeInstalled("leaf.pfx", leafPfx, CertificateType.Server, "secret"),
                    new CertificateToBeInstalled("ca-as-server.cer", ca.Export(X509ContentType.Cert), CertificateType.Server),
                    new CertificateToBeInstalled("none.cer", null, CertificateType.Server),
                    new CertificateToBeInstalled("junk.cer", new byte[] { 1, 2, 3 }, CertificateType.Server),
                },
                CancellationToken.None);

            Assert.Equal(
                new[] { PreInstallCertificateStatus.Ok, PreInstallCertificateStatus.Ok, PreInstallCertificateStatus.InvalidCS, PreInstallCertificateStatus.InvalidFileFormat, PreInstallCertificateStatus.InvalidFileFormat },
                results.Select(r => r.Status).ToArray());
            Assert.True(results[1].Certificate.HasPrivateKey);
            Assert.Equal(PreInstallCertificateStatus.Canceled, service.CreateCertificates(new[] { caFile }, new CancellationToken(true)).Single().Status);
        }

        [Fact]
        public void CERT_2_AddsFindsAndRemovesCertificatesInMachineStores()
        {
            var store = TestHost.Resolve<ICertificateStore>();
            var name = "CA.Core test " + Guid.NewGuid().ToString("N");
            using var root = MakeCertificate($"CN={name} root", true);
            using var intermediate = MakeCertificate($"CN={name} intermediate", true, root);
            using var leaf = MakeCertificate($"CN={name} leaf", false, intermediate);
            try
            {
                Assert.False(store.TryAddCertificateAuthority(intermediate, out var details));
                Assert.Contains("root certificate is missing", details);
                Assert.True(store.TryAddCertificateAuthority(PublicOnly(root), out _));
                store.AddCertificates(new CertificateChain(new[] { PublicOnly(intermediate) }, leaf));

                Assert.Equal(leaf.Thumbprint, store.GetCertificateBySubjectNameOrDefault(StoreName.My, leaf.Subject)?.Thumbprint);
                Assert.NotNull(store.GetPublicCertificateByThumbprintOrDefault(StoreName.CertificateAuthority, intermediate.Thumbprint));
                Assert.Equal(root.Thumbprint, store.FindTrustedRootForCertificate(leaf.Thumbprint)?.Thumbprint);
                Assert.True(store.TryRemoveCertificate(StoreName.My, leaf));
                Assert.Null(store.GetPublicCertificateByThumbprintOrDefault(StoreName.My, leaf.Thumbprint));
            }
            finally
            {
                store.RemoveCertificates(StoreName.My, new[] { leaf.Thumbprint });
                store.RemoveCertificates(StoreName.CertificateAuthority, new[] { intermediate.Thumbprint });
                store.RemoveCertificates(StoreName.Root, new[] { root.Thumbprint });
            }

            Assert.Null(store.GetPublicCertificateByThumbprintOrDefault(StoreName.Root, root.Thumbprint));
        }

        [Fact]
        public void CERT_3_WritesTheServerChainAndKeyAndReadsThemBack()
        {
            using var root = MakeCertificate("CN=CA.Core test chain root", true);
            using var leaf = MakeCertificate("CN=CA.Core test chain leaf", false, root);
            var files = TestHost.Resolve<IServerCertificateFileSystemService>();
            var writer = TestHost.Resolve<ICertificateFileWriter>();
            var folder = TestHost.Resolve<ICertificateLocations>().CertificateFolder;
            try
            {
                Directory.CreateDirectory(folder);
                files.WriteCertificateAndKeyToFile(new CertificateChain(new[] { PublicOnly(root) }, leaf));
                using (var chain = files.GetServerCertificatesWithPrivateKey())
                {
                    Assert.Equal(leaf.Thumbprint, chain.LeafCertificate.Thumbprint);
                    Assert.True(chain.LeafCertificate.HasPrivateKey);
                    Assert.Equal(root.Thumbprint, chain.IntermediateCertificates.Single().Thumbprint);
                }

                Assert.Equal(leaf.Thumbprint, TestHost.Resolve<IServerCertificateService>().GetServerCertificatesWithPrivateKey().LeafCertificate.Thumbprint);

                writer.WritePfxWithPrivateKey(leaf, Path.Combine(folder, "server.pfx"));
                using var pfx = new X509Certificate2(Path.Combine(folder, "server.pfx"), string.Empty);
                Assert.Equal(leaf.Thumbprint, pfx.Thumbprint);
                Assert.True(pfx.HasPrivateKey);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void CERT_4_MakesFindsAndRemovesTheRemotingCertificate()
        {
            var store = TestHost.Resolve<ICertificateStore>();
            var service = new RemotingCertificateService(store, new MachineFacts("catest" + Guid.NewGuid().ToString("N").Substring(0, 8)), new NetworkFacts());
            using var created = service.GetRemotingCertificate();
            try
            {
                Assert.Equal(service.GetDefaultRemotingSubjectName(), created.Subject);
                Assert.True(created.HasPrivateKey);
                Assert.Contains("localhost", created.Extensions["2.5.29.17"].Format(false));

                store.AddCertificates(new CertificateChain(created));
                using (var stored = service.GetRemotingCertificate())
                {
                    Assert.Equal(created.Thumbprint, stored.Thumbprint);
                }

                service.RemoveRemotingCertificateFromCertificateStore();
                Assert.Null(store.GetCertificateBySubjectNameOrDefault(StoreName.My, created.Subject));
            }
            finally
            {
                store.RemoveCertificates(StoreName.My, new[] { created.Thumbprint });

                // The certificate is made with a persisted key: remove the key container too.
                if (created.PrivateKey is RSACryptoServiceProvider key)
                {
                    key.PersistKeyInCsp = false;
                    key.Clear();
                }
            }
        }

        [Fact]
        public void CERT_5_ReadsCertificateFacts()
        {
            using var root = MakeCertificate("CN=Test Root, O=Example Org, L=Lund", true, pathLength: 2);
            using var intermediate = MakeCertificate("O=Example Intermediate", true, root);

            Assert.Equal("Test Root", CertificateStrings.GetSubjectDisplayName(root));
            Assert.Equal("Example Org", CertificateStrings.GetOrganisation(root));
            Assert.Equal("Lund", CertificateStrings.GetLocality(root));
            Assert.Equal("Example Intermediate", CertificateStrings.GetSubjectDisplayName(intermediate));
            Assert.Equal("Test Root", CertificateStrings.GetIssuerDisplayName(intermediate));
            Assert.Equal(2, CertificateCAService.GetPathLengthOrNull(root));
            Assert.Null(CertificateCAService.GetPathLengthOrNull(intermediate));
            Assert.True(CertificateCAService.HasCertificateAuthorityExtension(intermediate));
            Assert.False(CertificateTools.IsIntermediateCA(root));
            Assert.True(CertificateTools.IsIntermediateCA(intermediate));
            Assert.True(CertificateCompareService.AreEqual(root.RawData, PublicOnly(root).RawData));
            Assert.False(CertificateCompareService.AreEqual(root, intermediate));
            Assert.Equal("QBW2 FHWH 199Y MIC2 A4H7 VDJ3 6GR1 8RF4", ServerCertificateIdConverter.ToServerCertificateId("ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad"));

            var pem = root.ToPemCertificate("\n");
            Assert.StartsWith("-----BEGIN CERTIFICATE-----\n", pem);
            Assert.Equal(root.RawData, Convert.FromBase64String(pem.Replace("-----BEGIN CERTIFICATE-----", string.Empty).Replace("-----END CERTIFICATE-----", string.Empty).Replace("\n", string.Empty)));
        }

        [Theory]
        [InlineData(30, CertificateExpirationStatus.Ok)]
        [InlineData(3, CertificateExpirationStatus.AboutToExpire)]
        [InlineData(-1, CertificateExpirationStatus.Expired)]
        public void CERT_5_TellsTheExpirationStatus(int daysLeft, CertificateExpirationStatus expected)
        {
            using var certificate = MakeCertificate("CN=CA.Core test expiry", false, days: daysLeft);
            Assert.Equal(expected, CertificateExpirationService.GetExpirationStatus(certificate));
        }

        [Fact]
        public void CERT_6_DecidesWhetherFirmwareSupportsCertificatesAndHttps()
        {
            Assert.False(CertificateFirmwareValidator.SupportsNewApi("5.40", ProductType.Camera));
            Assert.True(CertificateFirmwareValidator.SupportsNewApi("5.50", ProductType.Camera));
            Assert.False(CertificateFirmwareValidator.SupportsNewApi("1.20", ProductType.DoorController));
            Assert.True(CertificateFirmwareValidator.SupportsNewApi("1.30", ProductType.DoorController));

            var validator = TestHost.Resolve<ICertificateFirmwareValidator>();
            Assert.False(validator.SupportsHttps("5.60", ProductType.Camera));
            Assert.True(validator.SupportsHttps("5.70", ProductType.Camera));
            Assert.True(validator.SupportsHttps("1.30", ProductType.DoorController));
            Assert.False(validator.SupportsHttps("1.20", ProductType.DoorController));
            Assert.False(validator.SupportsHttps("11.0", ProductType.ThermalSensor));
        }

        [Fact]
        public void CERT_7_PreparesHttpsBindingQueries()
        {
            // httpapi.dll is Windows-only: the calls are checked by reading; the endpoint and the
            // SSL set struct handed to it are checked here.
            Assert.NotNull(TestHost.Resolve<IHttpsBinder>());
            Assert.Equal(IntPtr.Size == 8 ? 88 : 56, Marshal.SizeOf<CA.Core.Certificates.HttpsBindings.NativeMethods.HttpServiceConfigSslSet>());

            using var endpoint = new UnmanagedIpEndpoint(new IPEndPoint(IPAddress.Parse("10.1.2.3"), 443));
            var pointer = endpoint.IpPointer;
            Assert.Equal(new byte[] { 0x01, 0xBB, 10, 1, 2, 3 }, Enumerable.Range(2, 6).Select(i => Marshal.ReadByte(pointer, i)));
        }

        [Fact]
        public void TryRemoveCertificateAuthorities_RemovesTheProductRootsButThePreservedOne()
        {
            var store = TestHost.Resolve<ICertificateStore>();
            using var old = MakeCertificate(CertificateAuthorityConstants.SubjectName, true);
            using var current = MakeCertificate(CertificateAuthorityConstants.SubjectName, true);
            try
            {
                Assert.True(store.TryAddCertificateAuthority(PublicOnly(old), out _));
                Assert.True(store.TryAddCertificateAuthority(PublicOnly(current), out _));

                Assert.True(store.TryRemoveCertificateAuthorities(out _, current));

                Assert.Null(store.GetPublicCertificateByThumbprintOrDefault(StoreName.Root, old.Thumbprint));
                Assert.NotNull(store.GetPublicCertificateByThumbprintOrDefault(StoreName.Root, current.Thumbprint));
            }
            finally
            {
                store.RemoveCertificates(StoreName.Root, new[] { old.Thumbprint, current.Thumbprint });
            }
        }

        private static X509Certificate2 MakeCertificate(string subject, bool isCa, X509Certificate2 issuer = null, int? pathLength = null, int days = 30)
        {
            var keyPairGenerator = new RsaKeyPairGenerator();
            keyPairGenerator.Init(new KeyGenerationParameters(Random, 1024));
            // Mono writes a private key (PFX export, CopyWithPrivateKey) with every number padded to full
            // length, and its BoringSSL refuses the key where that padding makes a non-minimal DER integer:
            // the certificate then has no private key. Only keys whose numbers are full length are used.
            AsymmetricCipherKeyPair keyPair;
            do
            {
                keyPair = keyPairGenerator.GenerateKeyPair();
            }
            while (keyPair.Private is RsaPrivateCrtKeyParameters k && (k.Exponent.BitLength <= 1016 || new[] { k.P, k.Q, k.DP, k.DQ, k.QInv }.Any(n => n.BitLength <= 504)));
            var issuerCertificate = issuer == null ? null : DotNetUtilities.FromX509Certificate(issuer);

            var generator = new X509V3CertificateGenerator();
            generator.SetSerialNumber(new BigInteger(64, Random).Add(BigInteger.One));
            generator.SetSubjectDN(new X509Name(subject));
            generator.SetIssuerDN(issuerCertificate?.SubjectDN ?? new X509Name(subject));
            generator.SetNotBefore(DateTime.UtcNow.AddDays(Math.Min(days, 0) - 1));
            generator.SetNotAfter(DateTime.UtcNow.AddDays(days));
            generator.SetPublicKey(keyPair.Public);
            generator.AddExtension(X509Extensions.BasicConstraints, true, pathLength.HasValue ? new BasicConstraints(pathLength.Value) : new BasicConstraints(isCa));
            generator.AddExtension(X509Extensions.SubjectKeyIdentifier, false, new SubjectKeyIdentifierStructure(keyPair.Public));
            if (issuerCertificate != null)
            {
                generator.AddExtension(X509Extensions.AuthorityKeyIdentifier, false, new AuthorityKeyIdentifierStructure(issuerCertificate));
            }

            var signingKey = issuer == null ? keyPair.Private : DotNetUtilities.GetRsaKeyPair(issuer.GetRSAPrivateKey()).Private;
            var certificate = generator.Generate(new Asn1SignatureFactory("SHA256WITHRSA", signingKey, Random));

            var pkcs12 = new Pkcs12StoreBuilder().Build();
            var entry = new X509CertificateEntry(certificate);
            pkcs12.SetKeyEntry("key", new AsymmetricKeyEntry(keyPair.Private), new[] { entry });
            using var pfx = new MemoryStream();
            pkcs12.Save(pfx, "test".ToCharArray(), Random);
            return new X509Certificate2(pfx.ToArray(), "test", X509KeyStorageFlags.Exportable);
        }

        private static X509Certificate2 PublicOnly(X509Certificate2 certificate) => new X509Certificate2(certificate.RawData);

        private sealed class MachineFacts : ISystemInformationService
        {
            public MachineFacts(string machineName) => MachineName = machineName;

            public bool IsPartOfDomain => false;

            public string UserDomainName => MachineName;

            public string MachineName { get; }

            public string ServiceUserName => MachineName + "\\service";

            public bool IsServiceUserPartOfDomain => false;
        }

        private sealed class NetworkFacts : INetworkConfigurationInformationService
        {
            public IPAddress LoopBack => IPAddress.Loopback;

            public IPAddress IPv6Loopback => IPAddress.IPv6Loopback;

            public string LocalHost => "localhost";

            public string Hostname => Dns.GetHostName();

            public IList<IPAddress> GetLocalIPAddresses() => new List<IPAddress>();
        }
    }
}
