/*
 * Encrypts and decrypts strings with AES using one process-wide key and IV derived by PBKDF2 from
 * a machine identifier or an override password. The getters derive that material lazily under
 * SyncRoot, and Encrypt and TryDecrypt hand it to the AES transforms. Text is encoded as UTF-16
 * and the ciphertext is Base64. Because the IV never changes, equal text always gives equal
 * ciphertext, which lets EncryptedString compare encrypted values ordinally.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Text;
using Telvonex.Core.Logging;

namespace CA.Core.Security.Cryptography
{
    /// <summary>
    ///     Provides symmetric encryption of strings.
    /// </summary>
    public static class StringEncryption
    {
        private static readonly object SyncRoot = new object();
        private const string EncryptionSalt = "ENCRYPTION_SALT_PLACEHOLDER";

        private static byte[] defaultKey;
        private static byte[] initializationVector;

        /// <summary>
        /// Either getter fills both fields in one BuildDefaultEncryptionKey call, and the lock
        /// keeps concurrent first callers from deriving the material at the same time.
        /// </summary>
        private static byte[] DefaultKey
        {
            get
            {
                lock (SyncRoot)
                {
                    if (defaultKey == null)
                    {
                        BuildDefaultEncryptionKey();
                    }
                    return defaultKey;
                }
            }
        }

        private static byte[] DefaultInitializationVector 
        {
            get
            {
                lock (SyncRoot)
                {
                    if (initializationVector == null)
                    {
                        BuildDefaultEncryptionKey();
                    }
                    return initializationVector;
                }
            }
        }

        /// <summary>
        ///     Encrypt text with the AES cryptographic algorithm.
        /// </summary>
        /// <param name="text">Text to encrypt</param>
        /// <returns>Encrypted Text</returns>
        public static string Encrypt(string text)
        {
            // Null and empty strings are returned unencrypted, so TryDecrypt can pass them back
            // unchanged.
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            using (Aes aes = Aes.Create())
            {
                aes.Padding = PaddingMode.PKCS7;
                // The derived key and IV replace the random ones from Aes.Create, while the
                // default CBC mode stays.
                ICryptoTransform encryptor = aes.CreateEncryptor(DefaultKey, DefaultInitializationVector);
                using (MemoryStream outputMemoryStream = new MemoryStream())
                {
                    using (CryptoStream cryptoStream = new CryptoStream(outputMemoryStream, encryptor, CryptoStreamMode.Write))
                    {
                        using (var cryptoStreamWriter = new StreamWriter(cryptoStream, Encoding.Unicode))
                        {
                            cryptoStreamWriter.Write(text);
                        }

                        // This runs after the writer's using block ends. Disposing the writer
                        // closes the CryptoStream, which writes the final PKCS7-padded block, and
                        // ToArray still works on the closed MemoryStream.
                        return Convert.ToBase64String(outputMemoryStream.ToArray());
                    }
                }
            }
        }

        /// <summary>
        ///     Attempts to decrypt text encrypted with the AES cryptographic algorithm.
        /// </summary>
        /// <param name="text">Text to decrypt</param>
        /// <param name="decryptedText">The decrypted text (if possible)</param>
        /// <returns>True if the text was decrypted, otherwise false</returns>
        public static bool TryDecrypt(string text, out string decryptedText)
        {
            // Null or empty input counts as a successful decryption and is returned unchanged.
            if (string.IsNullOrEmpty(text))
            {
                decryptedText = text;
                return true;
            }
            try
            {
                using (Aes aes = Aes.Create())
                {
                    #pragma warning disable CA1416
                    aes.Padding = PaddingMode.PKCS7;
                    #pragma warning restore CA1416
                    ICryptoTransform decryptor = aes.CreateDecryptor(DefaultKey, DefaultInitializationVector);
                    // Malformed Base64 throws here, and corrupt ciphertext usually fails the
                    // padding check while reading; both reach the catch.
                    using (MemoryStream inputMemoryStream = new MemoryStream(Convert.FromBase64String(text)))
                    {
                        using (CryptoStream cryptoStream = new CryptoStream(inputMemoryStream, decryptor, CryptoStreamMode.Read))
                        {
                            using var reader = new StreamReader(cryptoStream, Encoding.Unicode);
                            decryptedText = reader.ReadToEnd();
                            return true;
                        }
                    }
                }
            }
            catch (Exception e) when (e.IsNotFatal())
            {
                // Caught failures are logged and reported as false with a null result instead of
                // being thrown.
                Log.Info($"Unable to decrypt string: {e}");
                decryptedText = null;
                return false;
            }
        }

        /// <summary>
        /// Rebuilds both fields from the given password, so later calls use it and text encrypted
        /// under the earlier key no longer decrypts.
        /// </summary>
        internal static void OverrideDefaultEncryptionKey(string password)
        {
            BuildDefaultEncryptionKey(password);
        }

        private static void BuildDefaultEncryptionKey(string password = null)
        {
            if (password == null)
            {
                password = OS.Identification.DeprecatedMachineIdentifier;
            }

            password += EncryptionSalt;
#pragma warning disable CA5351 // Do Not Use Broken Cryptographic Algorithms
            // The salt depends only on the length of the password with the constant appended: a
            // 40-character value gives the MD5 hash of the ASCII text "40", which is 16 bytes.
            var salt = MD5.HashData(Encoding.ASCII.GetBytes(password.Length.ToString(CultureInfo.InvariantCulture)));
#pragma warning restore CA5351 // Do Not Use Broken Cryptographic Algorithms

#pragma warning disable CA5379 // Do Not Weaken Cryptographic Algorithms
            // 48 bytes are derived with 1000 SHA-1 iterations, enough for a 32-byte key plus a
            // 16-byte IV.
            var keyMaterial = Rfc2898DeriveBytes.Pbkdf2(password, salt, 1000, HashAlgorithmName.SHA1, 48);
#pragma warning restore CA5379 // Do Not Weaken Cryptographic Algorithms

            // Bytes 0–31 become the AES-256 key and bytes 32–47 the IV.
            defaultKey = keyMaterial.Take(32).ToArray();
            initializationVector = keyMaterial.Skip(32).ToArray();
        }

        /// <summary>
        /// Formats bytes as decimal values joined by dots, so {1, 23, 255} gives "1.23.255". The
        /// trailing dot is trimmed, and empty input gives an empty string.
        /// </summary>
        private static string ByteArrayToString(IEnumerable<byte> arr)
        {
            StringBuilder str = new StringBuilder();
            foreach (byte b in arr)
            {
                str.Append(b.ToString() + ".");
            }
            var result = str.ToString();
            if (result.EndsWith('.'))
            {
                result = result.Substring(0, result.Length - 1);
            }
            return result;
        }
    }
}
