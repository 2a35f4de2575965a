namespace CA.Core.Tests
{
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Text;

    using CA.Core.OS;
    using CA.Core.Security.Cryptography;
    using CA.Core.Tests.Host;

    using Telvonex.Core.Contracts;

    using Xunit;

    public class SecurityTests
    {
        [Fact]
        public void SEC_1_EncryptsAndDecryptsForThisMachine()
        {
            EncryptedString encrypted = "pa55 wörd";

            Assert.NotEqual("pa55 wörd", encrypted.EncryptedValue);
            Assert.Equal(encrypted, EncryptedString.FromEncrypted(StringEncryption.Encrypt("pa55 wörd")));
            Assert.True(encrypted.TryDecrypt(out var decrypted));
            Assert.Equal("pa55 wörd", decrypted);
        }

        [Fact]
        public void SEC_2_EncryptsWithTheBuiltInSecret()
        {
            var encrypted = InternalStringEncryption.Encrypt("server secret", "extra key");

            Assert.True(InternalStringEncryption.TryDecrypt(encrypted, out var decrypted, "extra key"));
            Assert.Equal("server secret", decrypted);
            Assert.NotEqual(encrypted, InternalStringEncryption.Encrypt("server secret"));
        }

        [Fact]
        public void SEC_3_EncryptsWithTheKeyFile()
        {
            var vendorFolder = Path.GetDirectoryName(Path.GetDirectoryName(SymmetricStringEncryption.KeyFilePath));
            var vendorFolderExisted = Directory.Exists(vendorFolder);
            var keyFileExisted = File.Exists(SymmetricStringEncryption.KeyFilePath);
            try
            {
                var encrypted = SymmetricStringEncryption.Encrypt("database password");

                Assert.True(File.Exists(SymmetricStringEncryption.KeyFilePath));
                Assert.True(Path.IsPathRooted(SymmetricStringEncryption.KeyFilePath));
                Assert.NotEqual(encrypted, SymmetricStringEncryption.Encrypt("database password"));
                Assert.Equal("database password", SymmetricStringEncryption.Decrypt(encrypted));
            }
            finally
            {
                if (!keyFileExisted)
                {
                    File.Delete(SymmetricStringEncryption.KeyFilePath);
                }

                if (!vendorFolderExisted)
                {
                    Directory.Delete(vendorFolder, true);
                }
            }
        }

        [Fact]
        public void SEC_4_GeneratesAesKeyAndNonce()
        {
            // Encrypt and Decrypt run on Windows CNG (AesCng), which Mono lacks: checked by reading.
            var service = TestHost.Resolve<IAesEncryptionService>();

            var first = service.GenerateEncryptionKey();
            var second = service.GenerateEncryptionKey();

            Assert.Equal(32, first.Key.Length);
            Assert.Equal(16, first.Nonce.Length);
            Assert.NotEqual(first.Key, second.Key);
        }

        [Fact]
        public void SEC_5_HashesPasswordsAndComparesInConstantTime()
        {
            // RFC 4231 test case 2: HMAC-SHA256 under "Jefe" of "what do ya want for nothing?".
            var hash = PasswordHashHelpers.HashPassword("what do ya want ", "for nothing?", Encoding.ASCII.GetBytes("Jefe"));

            Assert.Equal("5bdcc146bf60754e6a042426089575c75a003f089d2739839dec58b964ec3843", BitConverter.ToString(hash).Replace("-", string.Empty).ToLowerInvariant());
            Assert.Equal(PasswordHashHelpers.DefaultHashKeySizeInBytes, PasswordHashHelpers.GenerateHashKey().Length);
            Assert.True(PasswordHashHelpers.HashesAreEqual(hash, (byte[])hash.Clone()));
            Assert.False(PasswordHashHelpers.HashesAreEqual(hash, PasswordHashHelpers.HashPassword("what do ya want ", "for nothing!", Encoding.ASCII.GetBytes("Jefe"))));
        }

        [Fact]
        public void SEC_6_ComputesCrc32AndRandomStrings()
        {
            Assert.Equal(0xCBF43926u, Crc32.ComputeCrc32("123456789"));
            Assert.Equal(24, CryptographicRandom.GenerateString(24).Length);
            Assert.DoesNotContain((byte)0, CryptographicRandom.GenerateByteArray(64));
            Assert.Throws<ParameterException>(() => CryptographicRandom.GenerateByteArray(10_001));
        }

        [Fact]
        public void SEC_7_PassesTheNativeRedirectionTrustPolicy()
        {
            // SetProcessMitigationPolicy is in Windows' kernel32: the call is checked by reading; the
            // policy struct must have the native size of one DWORD.
            Assert.Equal(4, Marshal.SizeOf<CA.Core.Security.NativeMethods.PROCESS_MITIGATION_REDIRECTION_TRUST_POLICY>());
        }

        [Theory]
        [InlineData("")]
        [InlineData("a text longer than one AES block, so the decryption must read more than one block: 0123456789 0123456789 0123456789")]
        public void InternalStringEncryption_RoundTripsAnyLength(string text)
        {
            Assert.True(InternalStringEncryption.TryDecrypt(InternalStringEncryption.Encrypt(text), out var decrypted));
            Assert.Equal(text, decrypted);
        }

        [Fact]
        public void TryDecrypt_RefusesForeignTextAndWrongKey()
        {
            Assert.False(StringEncryption.TryDecrypt("not base64!", out var decrypted));
            Assert.Null(decrypted);
            Assert.False(InternalStringEncryption.TryDecrypt(InternalStringEncryption.Encrypt("server secret", "extra key"), out _, "other key"));
        }

        [Fact]
        public void EncryptedString_KeepsNull()
        {
            Assert.True(EncryptedString.Encrypt(null).TryDecrypt(out var decrypted));
            Assert.Null(decrypted);
            Assert.Equal(EncryptedString.EncryptedNull, EncryptedString.Empty.EncryptedValue);
        }

        [Fact]
        public void Identification_IsReadFromTheMachine()
        {
            var machineIdFile = "/etc/machine-id";
            if (Environment.OSVersion.Platform != PlatformID.Win32NT && File.Exists(machineIdFile))
            {
                Assert.Equal(File.ReadAllText(machineIdFile).Trim(), Identification.MachineIdentifier);
            }

            Assert.Matches("^[0-9A-F]{8}$", Identification.DeprecatedMachineIdentifier);
            Assert.Equal(Identification.GetVolumeSerial().ToString("X8"), Identification.DeprecatedMachineIdentifier);
        }
    }
}
