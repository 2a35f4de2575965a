namespace System.Security.Cryptography
{
    /// <summary>
    /// The static one-shot members of the hash, key derivation and random classes that .NET
    /// Framework 4.8 lacks.
    /// </summary>
    public static class CryptographyExtension
    {
        extension(MD5)
        {
            /// <summary>Computes the MD5 hash of <paramref name="source"/>.</summary>
            public static byte[] HashData(byte[] source)
            {
                using var md5 = MD5.Create();
                return md5.ComputeHash(source);
            }
        }

        extension(HMACSHA256)
        {
            /// <summary>Computes the HMAC-SHA256 of <paramref name="source"/> under <paramref name="key"/>.</summary>
            public static byte[] HashData(byte[] key, byte[] source)
            {
                using var hmac = new HMACSHA256(key);
                return hmac.ComputeHash(source);
            }
        }

        extension(Rfc2898DeriveBytes)
        {
            /// <summary>Derives <paramref name="outputLength"/> bytes from the password with PBKDF2.</summary>
            public static byte[] Pbkdf2(string password, byte[] salt, int iterations, HashAlgorithmName hashAlgorithm, int outputLength)
            {
                using var deriveBytes = new Rfc2898DeriveBytes(password, salt, iterations, hashAlgorithm);
                return deriveBytes.GetBytes(outputLength);
            }
        }

        extension(RandomNumberGenerator)
        {
            /// <summary>Returns <paramref name="count"/> cryptographically strong random bytes.</summary>
            public static byte[] GetBytes(int count)
            {
                var bytes = new byte[count];
                using var generator = RandomNumberGenerator.Create();
                generator.GetBytes(bytes);
                return bytes;
            }
        }
    }

    /// <summary>
    /// SHA256.HashData, apart from the others because its lowered form has MD5.HashData's signature.
    /// </summary>
    public static class Sha256Extension
    {
        extension(SHA256)
        {
            /// <summary>Computes the SHA-256 hash of <paramref name="source"/>.</summary>
            public static byte[] HashData(byte[] source)
            {
                using var sha256 = SHA256.Create();
                return sha256.ComputeHash(source);
            }
        }
    }
}
