namespace CA.Core.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using System.Threading;

    using CA.Core.Components;
    using CA.Core.Components.Security;
    using CA.Core.Components.Security.Validation;
    using CA.Core.Tests.Host;

    using Org.BouncyCastle.Asn1.X509;
    using Org.BouncyCastle.Crypto;
    using Org.BouncyCastle.Crypto.Generators;
    using Org.BouncyCastle.Crypto.Operators;
    using Org.BouncyCastle.Math;
    using Org.BouncyCastle.Security;
    using Org.BouncyCastle.X509;

    using BcCertificate = Org.BouncyCastle.X509.X509Certificate;

    using Xunit;

    public class ComponentCommandAndContentTests
    {
        private static readonly ComponentContext Context = new ComponentContext("abc_engine", "Engine", new Version(1, 2, 3));

        [Fact]
        public void COMP_3_BuildsTheComponentEnvironment()
        {
            HostSettings.EnsureRegistered();
            var service = TestHost.Resolve<IComponentEnvironmentVariableService>();

            var environment = service.CreateComponentEnvironment(Context);
            Assert.Equal(Path.Combine(new Locations().ComponentDataPath, "Engine"), environment["ACS_COMPONENT_DATA_PATH"]);
            Assert.Equal(new[] { "ACS_BACKUP_ARCHIVES_PATH", "ACS_CERTIFICATE_AUTHORITY_PATH", "ACS_CLIENT_INSTALLER_PATH", "ACS_COMPONENT_DATA_PATH", "ACS_COMPONENT_INSTALLATION_PATH", "ACS_COMPONENT_INSTALLATION_PATH_UNVERSIONED", "ACS_DEPLOYMENT_ENVIRONMENT", "ACS_FIREWALL_CONFIGURATION", "ACS_PORT_NUMBER_BASE", "ACS_PRODUCT_VERSION", "ACS_REVERSE_PROXY" }, environment.Keys.OrderBy(k => k, StringComparer.Ordinal));
            Assert.Equal(
                "v=" + environment["ACS_PRODUCT_VERSION"] + "/" + environment["ACS_COMPONENT_INSTALLATION_PATH"] + "/%ACS_UNKNOWN%",
                service.ExpandString("v=%ACS_PRODUCT_VERSION%/%ACS_COMPONENT_INSTALLATION_PATH%/%ACS_UNKNOWN%", Context));
        }

        private class Settings : ComponentCommandExecutorBaseSettings
        {
            // No job object (kernel32) here, and short polls for a quick test.
            public override bool ShouldTerminateWhenAcsTerminates => false;

            public override TimeSpan CancellationCheckInterval => TimeSpan.FromMilliseconds(50);

            public override IDictionary<string, string> EnvironmentVariables { get; } = new Dictionary<string, string> { { "CUSTOM", "c1" } };
        }

        [Fact]
        public void COMP_4_RunsAComponentCommandThroughCmd()
        {
            HostSettings.EnsureRegistered();
            PutCmdStandInOnPath();
            var folder = Path.Combine(Path.GetTempPath(), "comp4-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var script = Path.Combine(folder, "install.sh");
            File.WriteAllText(script, "#!/bin/sh\necho \"$CUSTOM $ACS_PRODUCT_VERSION $1\" > out.txt\necho \"failed: $2\" >&2\nexit $3\n");
            System.Diagnostics.Process.Start("chmod", "+x \"" + script + "\"").WaitForExit();
            try
            {
                var executor = TestHost.Resolve<IComponentCommandExecutor>();

                executor.ExecuteCommandAsync(new ComponentCommand(CommandType.Install, "install.sh", folder, "a b 0"), Context, new Settings(), CancellationToken.None).Wait();
                Assert.Equal("c1 " + TestHost.Resolve<CA.Core.ApplicationSettings.IProductInformation>().ProductVersion + " a", File.ReadAllText(Path.Combine(folder, "out.txt")).Trim());

                var failure = Assert.Throws<ComponentCommandException>(() => executor
                    .ExecuteCommandAsync(new ComponentCommand(CommandType.Install, "install.sh", folder, "a disk 3"), Context, new Settings(), CancellationToken.None)
                    .GetAwaiter().GetResult());
                Assert.Equal(3, failure.ExitCode);
                Assert.Equal("failed: disk", failure.StandardError);
                Assert.False(failure.TimedOut);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        /// <summary>Puts stubs/cmd (the stand-in for cmd.exe) first on this process's PATH, where the executor looks for "cmd".</summary>
        private static void PutCmdStandInOnPath()
        {
            var folder = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(folder.FullName, "stubs", "cmd", "cmd")))
            {
                folder = folder.Parent;
            }

            var path = Environment.GetEnvironmentVariable("PATH");
            var standIn = Path.Combine(folder.FullName, "stubs", "cmd");
            if (!path.StartsWith(standIn + Path.PathSeparator, StringComparison.Ordinal))
            {
                Environment.SetEnvironmentVariable("PATH", standIn + Path.PathSeparator + path);
            }
        }

        [Fact]
        public void COMP_5_LoadsAndVerifiesSignedComponentContent()
        {
            var pki = new TestPki();
            var folder = Path.Combine(Path.GetTempPath(), "comp5-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var store = new System.Security.Cryptography.X509Certificates.X509Store(System.Security.Cryptography.X509Certificates.StoreName.Root, System.Security.Cryptography.X509Certificates.StoreLocation.CurrentUser);
            store.Open(System.Security.Cryptography.X509Certificates.OpenFlags.ReadWrite);
            var root = new System.Security.Cryptography.X509Certificates.X509Certificate2(pki.Root.GetEncoded());
            try
            {
                var plugin = pki.MakeComponentZip(folder);
                var signedZip = Path.Combine(folder, "signed.zip");
                pki.Pack(signedZip, plugin, pki.Sign(File.ReadAllBytes(plugin)));

                var content = TestHost.Resolve<IComponentContentFactory>().TryCreate(signedZip, false);
                var signatureService = TestHost.Resolve<IComponentSignatureService>();
                Assert.Equal(ContentValidationFailureReason.InvalidChain, Assert.IsType<FailedContentValidation>(signatureService.ValidateComponentContent(content)).Reason);

                store.Add(root);
                var success = Assert.IsType<SuccessfulContentValidation>(signatureService.ValidateComponentContent(content));
                Assert.Equal(CertificateValidationWarnings.NotSignedByTelvonex, success.Warnings);

                var tampered = Path.Combine(folder, "tampered.zip");
                pki.Pack(tampered, plugin, pki.Sign(new byte[] { 1, 2, 3 }));
                var tamperedContent = TestHost.Resolve<IComponentContentFactory>().TryCreate(tampered, false);
                Assert.Equal(ContentValidationFailureReason.SignatureVerificationFailed, Assert.IsType<FailedContentValidation>(signatureService.ValidateComponentContent(tamperedContent)).Reason);
            }
            finally
            {
                store.Remove(root);
                store.Close();
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void BundledComponentFolderNeedsItsCertificates()
        {
            var pki = new TestPki();
            var folder = Path.Combine(Path.GetTempPath(), "comp5b-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                var plugin = pki.MakeComponentZip(folder);
                var signature = pki.Sign(File.ReadAllBytes(plugin));
                File.WriteAllBytes(Path.Combine(folder, "signature.sig"), signature);
                File.WriteAllBytes(Path.Combine(folder, "certificate.crt"), pki.Leaf.GetEncoded());
                File.WriteAllBytes(Path.Combine(folder, "intermediate.crt"), pki.Intermediate.GetEncoded());
                var factory = TestHost.Resolve<IComponentContentFactory>();
                Assert.Null(factory.TryCreate(folder, true));

                File.WriteAllBytes(Path.Combine(folder, "root.crt"), pki.Root.GetEncoded());
                var content = factory.TryCreate(folder, true);
                Assert.Equal(signature, content.Signature);
                using (var stream = content.CreateComponentZipFileStream())
                {
                    Assert.True(TestHost.Resolve<IComponentSignatureService>().HasExpectedSignature(signature, stream, (Org.BouncyCastle.Crypto.Parameters.RsaKeyParameters)pki.Leaf.GetPublicKey()));
                }
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void UnsignedComponentZipIsReadAsLegacyContent()
        {
            var folder = Path.Combine(Path.GetTempPath(), "comp5u-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                var zip = new TestPki().MakeComponentZip(folder);
                var content = TestHost.Resolve<IComponentContentFactory>().TryCreate(zip, false);

                Assert.Null(content.Signature);
                Assert.Equal(ContentValidationFailureReason.MissingSignature, Assert.IsType<FailedContentValidation>(TestHost.Resolve<IComponentSignatureService>().ValidateComponentContent(content)).Reason);
                Assert.Null(TestHost.Resolve<IComponentContentFactory>().TryCreate(Path.Combine(folder, "none.zip"), false));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        /// <summary>A root, an intermediate and a leaf certificate made for the test, with the leaf's key to sign.</summary>
        private class TestPki
        {
            private readonly SecureRandom random = new SecureRandom();
            private readonly AsymmetricCipherKeyPair leafKey;

            public TestPki()
            {
                var rootKey = NewKey();
                var intermediateKey = NewKey();
                leafKey = NewKey();
                Root = Issue("CN=Test Root", rootKey, "CN=Test Root", rootKey.Public, true);
                Intermediate = Issue("CN=Test Root", rootKey, "CN=Test Intermediate", intermediateKey.Public, true);
                Leaf = Issue("CN=Test Intermediate", intermediateKey, "CN=Test Publisher, O=Test Publisher, C=SE", leafKey.Public, false);
            }

            public BcCertificate Root { get; }

            public BcCertificate Intermediate { get; }

            public BcCertificate Leaf { get; }

            public byte[] Sign(byte[] data)
            {
                var signer = SignerUtilities.GetSigner("SHA256withRSA");
                signer.Init(true, leafKey.Private);
                signer.BlockUpdate(data, 0, data.Length);
                return signer.GenerateSignature();
            }

            public string MakeComponentZip(string folder)
            {
                var path = Path.Combine(folder, "plugin.zip");
                using (var archive = ZipFile.Open(path, ZipArchiveMode.Create))
                using (var writer = new StreamWriter(archive.CreateEntry("metadata.json").Open()))
                {
                    writer.Write("{}");
                }

                return path;
            }

            public void Pack(string path, string plugin, byte[] signature)
            {
                using (var archive = ZipFile.Open(path, ZipArchiveMode.Create))
                {
                    archive.CreateEntryFromFile(plugin, "plugin.zip");
                    Add(archive, "signature.sig", signature);
                    Add(archive, "certificate.crt", Leaf.GetEncoded());
                    Add(archive, "intermediate.crt", Intermediate.GetEncoded());
                }
            }

            private static void Add(ZipArchive archive, string name, byte[] bytes)
            {
                using (var stream = archive.CreateEntry(name).Open())
                {
                    stream.Write(bytes, 0, bytes.Length);
                }
            }

            private AsymmetricCipherKeyPair NewKey()
            {
                var generator = new RsaKeyPairGenerator();
                generator.Init(new KeyGenerationParameters(random, 1024));
                return generator.GenerateKeyPair();
            }

            private BcCertificate Issue(string issuer, AsymmetricCipherKeyPair issuerKey, string subject, AsymmetricKeyParameter subjectKey, bool isCa)
            {
                var generator = new X509V3CertificateGenerator();
                generator.SetSerialNumber(BigInteger.ProbablePrime(64, random));
                generator.SetIssuerDN(new X509Name(issuer));
                generator.SetSubjectDN(new X509Name(subject));
                generator.SetNotBefore(DateTime.UtcNow.AddDays(-1));
                generator.SetNotAfter(DateTime.UtcNow.AddYears(1));
                generator.SetPublicKey(subjectKey);
                generator.AddExtension(X509Extensions.BasicConstraints, true, new BasicConstraints(isCa));
                generator.AddExtension(X509Extensions.KeyUsage, true, new KeyUsage(isCa ? KeyUsage.KeyCertSign | KeyUsage.CrlSign : KeyUsage.DigitalSignature));
                return generator.Generate(new Asn1SignatureFactory("SHA256WithRSA", issuerKey.Private, random));
            }
        }
    }
}
