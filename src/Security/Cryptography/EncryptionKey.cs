namespace CA.Core.Security.Cryptography;

/// <summary>
///     An encryption key with the key, and a nonce  
/// </summary>
public class EncryptionKey
{
    /// <summary>
    ///     Instantiates a new instance of the EncryptionKey class
    /// </summary>
    /// <param name="key">The key.</param>
    /// <param name="nonce">The nonce.</param>
    public EncryptionKey(byte[] key, byte[] nonce)
    {
        // Arrays are stored by reference, so later changes to the caller's arrays change this key.
        Key = key;
        Nonce = nonce;
    }

    /// <summary>
    ///     Gets the generated key
    /// </summary>
    public byte[] Key { get; }

    /// <summary>
    ///     Gets the generated initialization vector
    /// </summary>
    public byte[] Nonce { get; }
}
