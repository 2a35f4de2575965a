/*
 * Defines decimal bit and binary byte size constants as longs.
 */
namespace CA.Core;

/// <summary>
/// Reference: https://en.wikipedia.org/wiki/Byte
/// </summary>
public static class DataSize
{
    // Decimal (SI) Prefixes

    public const long Kilobit = 1_000;
    public const long Megabit = 1_000_000;
    public const long Gigabit = 1_000_000_000;
    public const long Terabit = 1_000_000_000_000;

    // Binary (IEC) Prefixes

    public const long Kilobyte = 1_024;
    /// <summary>
    /// Powers of 1,024: 1,024 × 1,024 = 1,048,576, and each following line multiplies by 1,024
    /// again.
    /// </summary>
    public const long Megabyte = 1_048_576;
    public const long Gigabyte = 1_073_741_824;
    public const long Terabyte = 1_099_511_627_776;
}
