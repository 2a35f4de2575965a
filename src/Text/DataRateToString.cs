/*
 * Formats a transfer rate by reusing the size formatter and appending "/s". Byte rates step by
 * 1024 and bit rates by 1000, so 1500 bits per second reads "1.50 Kbit/s".
 */
namespace CA.Core.Text
{
    public static class DataRateToString
    {
        private const string PerSecond = "/s";

        /// <summary>
        /// A negative value goes through the long size overload, which puts "-" before the
        /// magnitude.
        /// </summary>
        public static string GetByteRateText(long rate)
        {
            return DataSizeToString.GetByteSizeText(rate) + PerSecond;
        }

        public static string GetByteRateText(ulong rate)
        {
            return DataSizeToString.GetByteSizeText(rate) + PerSecond;
        }

        public static string GetBitrateText(long rate)
        {
            // A negative rate is shown by magnitude with a leading minus sign, as GetByteSizeText does.
            return (rate < 0 ? "-" + DataSizeToString.GetBitSizeText((ulong)-rate) : DataSizeToString.GetBitSizeText((ulong)rate)) + PerSecond;
        }

        public static string GetBitrateText(ulong rate)
        {
            return DataSizeToString.GetBitSizeText(rate) + PerSecond;
        }
    }
}
