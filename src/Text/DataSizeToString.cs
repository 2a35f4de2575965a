/*
 * Turns a count of bytes or bits into short, culture-invariant text with a unit. Signed byte sizes
 * are reduced to their magnitude, given a leading minus sign, and passed to the unsigned
 * formatter. That formatter picks the largest unit the value reaches, stepping by 1024 for bytes
 * and by 1000 for bits. The scaled value then gets fewer decimals as it grows, keeping the number
 * at about three significant digits.
 */
using System.Globalization;

namespace CA.Core.Text
{
    public static class DataSizeToString
    {
        public static string GetByteSizeText(long size)
        {
            if (size >= 0)
            {
                return GetByteSizeText((ulong)size);
            }

            return "-" + GetByteSizeText((ulong)-size);
        }

        public static string GetByteSizeText(int size)
        {
            if (size >= 0)
            {
                return GetByteSizeText((ulong)size);
            }

            // Widening to long before negating avoids overflow at int.MinValue: -(long)-2147483648
            // is 2147483648, which fits the ulong.
            return "-" + GetByteSizeText((ulong)-(long)size);
        }

        public static string GetByteSizeText(ulong size)
        {
            const ulong terabyte = 1099511627776UL;
            const ulong gigabyte = 1073741824UL;
            const ulong megabyte = 1048576UL;
            const ulong kilobyte = 1024UL;

            // Units are tried from largest down, so the first match wins; 1536 fails the TB, GB
            // and MB tests and lands in KB as 1.5, printed "1.50 KB".
            if (size >= terabyte)
            {
                double tSize = size / (double)terabyte;
                return string.Format(CultureInfo.InvariantCulture, "{0} TB", GetFractionString(tSize));
            }

            if (size >= gigabyte)
            {
                double gbSize = (size / (double)gigabyte);
                return string.Format(CultureInfo.InvariantCulture, "{0} GB", GetFractionString(gbSize));
            }

            if (size >= megabyte)
            {
                double mbSize = (size / (double)megabyte);
                return string.Format(CultureInfo.InvariantCulture, "{0} MB", GetFractionString(mbSize));
            }

            if (size >= kilobyte)
            {
                double kbSize = (size / (double)kilobyte);
                return string.Format(CultureInfo.InvariantCulture, "{0} KB", GetFractionString(kbSize));
            }

            // Below 1024 the integer count prints with no decimals, e.g. "512 B".
            return string.Format(CultureInfo.InvariantCulture, "{0} B", size);
        }

        /// <summary>
        /// Bits use decimal steps of 1000, so 2500000 gives 2.5 and prints "2.50 Mbit".
        /// </summary>
        public static string GetBitSizeText(ulong size)
        {
            const ulong terabit = 1000000000000UL;
            const ulong gigabit = 1000000000UL;
            const ulong megabit = 1000000UL;
            const ulong kilobit = 1000UL;

            if (size >= terabit)
            {
                double tSize = size / (double)terabit;
                return string.Format(CultureInfo.InvariantCulture, "{0} Tbit", GetFractionString(tSize));
            }

            if (size >= gigabit)
            {
                double gbSize = (size / (double)gigabit);
                return string.Format(CultureInfo.InvariantCulture, "{0} Gbit", GetFractionString(gbSize));
            }

            if (size >= megabit)
            {
                double mbSize = (size / (double)megabit);
                return string.Format(CultureInfo.InvariantCulture, "{0} Mbit", GetFractionString(mbSize));
            }

            if (size >= kilobit)
            {
                double kbSize = (size / (double)kilobit);
                return string.Format(CultureInfo.InvariantCulture, "{0} Kbit", GetFractionString(kbSize));
            }

            return string.Format(CultureInfo.InvariantCulture, "{0} bit", size);
        }

        private static string GetFractionString(double d)
        {
            return d.ToString(GetFractionFormatString(d), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Decimals shrink as the value grows: 100 or more gets none, 10 up to 100 gets one, and
        /// below 10 gets two, so 123.4 prints "123", 12.34 prints "12.3" and 1.234 prints "1.23".
        /// </summary>
        private static string GetFractionFormatString(double d)
        {
            if (d >= 100)
            {
                return "F0";
            }

            if (d >= 10)
            {
                return "F1";
            }

            return "F2";
        }
    }
}
