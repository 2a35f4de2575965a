namespace CA.Core.Security.Cryptography;

/// <summary>
///     Encrypts and decrypts bytes with AES under a generated key and nonce
/// </summary>
public interface IAesEncryptionService
{
    /// <summary>
    ///     Generates a random AES key and IV
    /// </summary>
    EncryptionKey GenerateEncryptionKey();

    /// <summary>
    ///     Encrypts count bytes of buffer, starting at offset
    /// </summary>
    byte[] Encrypt(byte[] buffer, int offset, int count, EncryptionKey encryptionKey);

    /// <summary>
    ///     Decrypts the whole array
    /// </summary>
    byte[] Decrypt(byte[] dataToDecrypt, EncryptionKey encryptionKey);

    /// <summary>
    ///     Decrypts count bytes of dataToDecrypt, starting at offset
    /// </summary>
    byte[] Decrypt(byte[] dataToDecrypt, int offset, int count, EncryptionKey encryptionKey);
}
