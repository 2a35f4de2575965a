using System.Security.Cryptography;
using Telvonex.Core.Contracts;
using CA.Core.Text;

namespace CA.Core.Security.Cryptography;

/// <summary>
///     A class for the generation of random bytes output.
/// </summary>
public static class CryptographicRandom
{
    private const uint MaxKeyLength = 10_000;

    /// <summary>
    ///     Generate a Base64 encoded, cryptographically secure random string of the specified length.
    /// </summary>
    /// <param name="keyLength">The desired number of bytes to request from the random number generator. Must be in the range [0, 10000].</param>
    /// <exception cref="ArgumentException">Thrown if the input length is outside of the documented bounds.</exception>
    public static string GenerateString(uint keyLength)
    {
        // The bound is inclusive, so 10,000 is accepted. A length of 0 yields an empty string.
        Parameter.Requires(keyLength <= MaxKeyLength, Txt.I($"input must be less than {MaxKeyLength}"));

        using var randomNumberGenerator = RandomNumberGenerator.Create();

        try
        {
            byte[] randomBuffer = new byte[keyLength];
            // GetNonZeroBytes never returns a zero byte, so each byte takes one of 255 values.
            randomNumberGenerator.GetNonZeroBytes(randomBuffer);
            // Base64 gives 4 characters per 3 bytes, so the text is always at least keyLength
            // long. For example, 10 bytes give 16 characters, cut to 10.
            return Convert.ToBase64String(randomBuffer).Substring(0, (int)keyLength);
        }
        catch (CryptographicException)
        {
            // Generator failures leave as the exception built by Asserter.FailException, not as
            // CryptographicException.
            throw Asserter.FailException("Unable to initialize the crypto provider");
        }
    }

    /// <summary>
    ///     Generate a cryptographically secure random byte array of the specified length.
    /// </summary>
    /// <param name="keyLength">The desired number of bytes to request from the random number generator. Must be in the range [0, 10000].</param>
    /// <exception cref="ArgumentException">Thrown if the input length is outside of the documented bounds.</exception>
    public static byte[] GenerateByteArray(uint keyLength)
    {
        Parameter.Requires(keyLength <= MaxKeyLength, Txt.I($"input must be less than {MaxKeyLength}"));
        using var randomNumberGenerator = RandomNumberGenerator.Create();
        try
        {
            byte[] randomBuffer = new byte[keyLength];
            // Same nonzero-byte rule as GenerateString; length 0 returns an empty array.
            randomNumberGenerator.GetNonZeroBytes(randomBuffer);
            return randomBuffer;
        }
        catch (CryptographicException)
        {
            throw Asserter.FailException("Unable to initialize the crypto provider");
        }
    }
}
