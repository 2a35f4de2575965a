using System;
using System.Security.Cryptography;
using System.Text;

namespace CA.Core.Security.Cryptography
{
    /// <summary>
    /// Keyed password hashing: HMAC-SHA256 over the UTF-8 password followed by the UTF-8 salt.
    /// </summary>
    public static class PasswordHashHelpers
    {
        /// <summary>
        /// 64 bytes equals the HMAC-SHA256 block size, so the key is used as is rather than hashed
        /// down first.
        /// </summary>
        public const int DefaultHashKeySizeInBytes = 64;

        /// <summary>
        /// Generates a hash key to be provided to <see cref="HashPassword(string, string, byte[])"/>.
        /// </summary>
        public static byte[] GenerateHashKey()
        {
            return RandomNumberGenerator.GetBytes(DefaultHashKeySizeInBytes);
        }

        /// <summary>
        /// Hashes the provided password using the given salt and key. This function assumes
        /// that the provided key was securely generated using <see cref="GenerateHashKey"/>.
        /// </summary>
        /// <param name="password">The password to hash.</param>
        /// <param name="salt">The user-specific password salt.</param>
        /// <param name="hashKey">The securely-generated hash key to use to compute the password HMAC.</param>
        /// <returns>The computed hash for the provided password, salt, and hash key.</returns>
        public static byte[] HashPassword(string password, string salt, byte[] hashKey)
        {
            ArgumentNullException.ThrowIfNull(password, nameof(password));
            ArgumentNullException.ThrowIfNull(salt, nameof(salt));
            ArgumentNullException.ThrowIfNull(hashKey, nameof(hashKey));

            byte[] passwordBytes = null;
            byte[] passwordAndSaltBuffer = null;

            try
            {
                passwordBytes = Encoding.UTF8.GetBytes(password);
                byte[] saltBytes = Encoding.UTF8.GetBytes(salt);

                // Password bytes come first, then salt bytes, with no separator. Changing the
                // order or adding a separator changes every stored hash.
                passwordAndSaltBuffer = new byte[passwordBytes.Length + saltBytes.Length];
                Buffer.BlockCopy(passwordBytes, 0, passwordAndSaltBuffer, 0, passwordBytes.Length);
                Buffer.BlockCopy(saltBytes, 0, passwordAndSaltBuffer, passwordBytes.Length, saltBytes.Length);

                // Always returns 32 bytes. The finally block still wipes the buffers if hashing
                // throws.
                return HMACSHA256.HashData(hashKey, passwordAndSaltBuffer);
            }
            finally
            {
                // Suppress: used for security-sensitive operations
                #pragma warning disable CA1416
                if (passwordBytes is not null)
                {
                    // Wipes the plaintext password bytes before the array is left to the garbage
                    // collector.
                    CryptographicOperations.ZeroMemory(passwordBytes);
                }

                if (passwordAndSaltBuffer is not null)
                {
                    // The combined buffer also holds the password, so it is wiped too.
                    CryptographicOperations.ZeroMemory(passwordAndSaltBuffer);
                }
                #pragma warning restore CA1416
            }
        }

        /// <summary>
        /// Compares two hashes.
        /// <para>
        /// Returns <see langword="true"/> if the hashes are equal;
        /// <see langword="false"/> otherwise.
        /// </para>
        /// </summary>
        /// <param name="storedHash">The stored password hash.</param>
        /// <param name="incomingHash">The incoming password hash to compare.</param>
        public static bool HashesAreEqual(byte[] storedHash, byte[] incomingHash)
        {
            // Comparison time depends only on length, not on where bytes differ. Arrays of
            // different lengths return false.
            ArgumentNullException.ThrowIfNull(storedHash, nameof(storedHash));
            ArgumentNullException.ThrowIfNull(incomingHash, nameof(incomingHash));

            // Suppress: used for security-sensitive operations
            #pragma warning disable CA1416
            return CryptographicOperations.FixedTimeEquals(storedHash, incomingHash);
            #pragma warning restore CA1416
        }
    }
}
