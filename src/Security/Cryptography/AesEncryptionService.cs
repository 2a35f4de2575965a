using System.Runtime.Versioning;
using System.Security.Cryptography;

namespace CA.Core.Security.Cryptography;

/// <summary>
///     Encrypts and decrypts using AES
/// </summary>
public class AesEncryptionService : IAesEncryptionService
{
    /// <summary>
    /// 32 bytes selects AES-256 when the array is assigned to SymmetricAlgorithm.Key.
    /// </summary>
    private static readonly int EncryptionKeySize = 32;              // 32 byte encryption key
    /// <summary>
    /// The nonce becomes the CBC IV, so it must be exactly 16 bytes, the AES block size.
    /// </summary>
    private static readonly int NonceSize = 16;                      // the next 16 bytes are the nonce

    /// <summary>
    ///     Generates a random AES key and IV
    /// </summary>
    /// <returns>An encryption key, including the key and the IV</returns>
    public EncryptionKey GenerateEncryptionKey()
    {
        // Key and nonce are drawn separately. Both stay inside the returned EncryptionKey, so
        // Encrypt and Decrypt must be given the same key and nonce bytes.
        using var randomNumberGenerator = RandomNumberGenerator.Create();

        byte[] key = new byte[EncryptionKeySize];
        randomNumberGenerator.GetBytes(key);
        byte[] nonce = new byte[NonceSize];
        randomNumberGenerator.GetBytes(nonce);
        return new EncryptionKey(key, nonce);
    }

    /// <summary>
    ///     Encrypts an array of bytes with AES
    /// </summary>
    /// <param name="buffer">An array that contains the plaintext</param>
    /// <param name="offset">The offset from the beginning of "in" at which to begin encrypting</param>
    /// <param name="count">The number of bytes to encrypt, starting at the "offset"</param>
    /// <param name="encryptionKey">The key used for encryption</param>
    /// <returns>An array containing the encrypted output</returns>
    public byte[] Encrypt(byte[] buffer, int offset, int count, EncryptionKey encryptionKey)
    {
        // suppressing because this code is old and would take a while to make changes to it.
#pragma warning disable CA1416
        using var cryptoServiceProvider = new AesCng();
        // The AesCng instance is disposed on return, after the helper has copied out the full
        // ciphertext.
        return EncryptWithSymmetricAlgorithm(buffer, offset, count, cryptoServiceProvider, encryptionKey);
#pragma warning restore CA1416
    }

    /// <summary>
    ///     Decrypts an array of bytes with AES
    /// </summary>
    /// <param name="dataToDecrypt">An array that contains the ciphertext</param>
    /// <param name="encryptionKey">The key used for encryption</param>
    /// <returns>An array containing the decrypted output</returns>
    public byte[] Decrypt(byte[] dataToDecrypt, EncryptionKey encryptionKey)
    {
        // Decrypts the whole array. A null array throws here, before any cryptographic work.
        return Decrypt(dataToDecrypt, 0, dataToDecrypt.Length, encryptionKey);
    }

    /// <summary>
    ///     Decrypts an array of bytes with AES
    /// </summary>
    /// <param name="dataToDecrypt">An array that contains the ciphertext</param>
    /// <param name="offset">The offset from the beginning of "in" at which to begin decrypting</param>
    /// <param name="count">The number of bytes to decrypt, starting at the "offset"</param>
    /// <param name="encryptionKey">The key used for encryption</param>
    /// <returns>An array containing the decrypted output</returns>
    public byte[] Decrypt(byte[] dataToDecrypt, int offset, int count, EncryptionKey encryptionKey)
    {
        // suppressing because this code is old and would take a while to make changes to it.
#pragma warning disable CA1416 // This call site is reachable on all platforms. 'AesCng' is unsupported on: 'ios', 'maccatalyst', 'tvos'
        using var cryptoServiceProvider = new AesCng();
        // Disposal order matches Encrypt: the helper returns a copied array before the algorithm
        // is released.
        return DecryptUsingSymmetricAlgorithm(dataToDecrypt, offset, count, cryptoServiceProvider, encryptionKey);
#pragma warning restore CA1416 // This call site is reachable on all platforms. 'AesCng' is unsupported on: 'ios', 'maccatalyst', 'tvos'
    }

    /// <summary>
    ///     Uses the given algorithm to decrypt
    /// </summary>
    /// <returns>The decrypted data</returns>
    private static byte[] DecryptUsingSymmetricAlgorithm(byte[] dataToDecrypt, int offset, int count, SymmetricAlgorithm algorithm,
                                                         EncryptionKey encryptionKey)
    {
        // Mode, padding, key and IV must match EncryptWithSymmetricAlgorithm. Otherwise the output
        // is garbage or padding removal throws CryptographicException.
        algorithm.Mode = CipherMode.CBC;
        algorithm.Padding = PaddingMode.PKCS7;
        algorithm.Key = encryptionKey.Key;
        algorithm.IV = encryptionKey.Nonce;

        using var plaintextStream = new MemoryStream();
        var cryptoStream = new CryptoStream(plaintextStream, algorithm.CreateDecryptor(), CryptoStreamMode.Write);

        cryptoStream.Write(dataToDecrypt, offset, count);

        // Removes PKCS7 padding. A wrong key or truncated ciphertext usually surfaces here as a
        // CryptographicException.
        cryptoStream.FlushFinalBlock();

        // ToArray returns a copy, so the result stays valid after the stream is disposed.
        return plaintextStream.ToArray();
    }

    private static byte[] EncryptWithSymmetricAlgorithm(byte[] buffer, int offset, int count, SymmetricAlgorithm algorithm, EncryptionKey encryptionKey)
    {
        // Create a rijndeal ciphertext
        algorithm.Mode = CipherMode.CBC;
        // PKCS7 always adds 1 to 16 bytes, so output length is count rounded up past the next
        // block boundary: 20 bytes give 32, and 16 bytes also give 32.
        algorithm.Padding = PaddingMode.PKCS7;
        algorithm.Key = encryptionKey.Key;
        algorithm.IV = encryptionKey.Nonce;

        using var ciphertextStream = new MemoryStream();
        var cryptoStream = new CryptoStream(ciphertextStream, algorithm.CreateEncryptor(), CryptoStreamMode.Write);
        cryptoStream.Write(buffer, offset, count);
        // Must run before ToArray, or the last padded block is not yet in the stream.
        cryptoStream.FlushFinalBlock();
        return ciphertextStream.ToArray();
    }
}
