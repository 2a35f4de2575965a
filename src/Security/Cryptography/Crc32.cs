namespace CA.Core.Security.Cryptography
{
    using System;
    using System.Text;

    /// <summary>Class for calculating CRC on data integrity control.</summary>
    /// <remarks>Original source obtained from <a href="http://www.w3.org/TR/png/#D-CRCAppendix">www.w3.org/TR/png/#D-CRCAppendix</a></remarks>
    public static class Crc32
    {
        /// <summary>Gets the internalpolynomial.</summary>
        public static uint Internalpolynomial
        {
            get { return internalPolynomial; }
        }

        /// <summary>The CRC32 standard initial polynomial. Do not change.</summary>
        private const uint standardPolynomial = 0xedb88320u;

        /// <summary>The current Polynomial. Use Init to change. Default is standard.</summary>
        private static uint internalPolynomial;

        // Is table computed, or was polynomial initialized?
        private static bool initialized;

        /// <summary>The value used for the table initialization.</summary>
        private const int tableSize = 256;

        // Table filled with 256 presets.
        private static readonly uint[] table = new uint[tableSize];

        /// <summary>Gets a value indicating whether initialized.</summary>
        public static bool Initialized
        {
            get { return initialized; }
        }

        /// <summary>Initializes the variables if not initialized.</summary>
        private static void AssureInitialized()
        {
            // The table is built lazily on first use with the standard polynomial unless Init was
            // called first. The check is not synchronized, so concurrent first calls may both
            // build the table with the same values.
            if (initialized == false)
            {
                Init(standardPolynomial);
            }
        }

        private static void Init(uint polynomial)
        {
            // The table is rebuilt in place, so changing the polynomial while another thread
            // computes gives mixed results.
            internalPolynomial = polynomial;

            // Each entry is the CRC of one byte value, processed bit by bit, least significant bit
            // first (reflected form).
            for (uint i = 0; i < tableSize; i++)
            {
                uint value = i;
                for (uint j = 8; j > 0; j--)
                {
                    if ((value & 1) != 0)
                    {
                        value = (value >> 1) ^ internalPolynomial;
                    }
                    else
                    {
                        value >>= 1;
                    }
                }

                table[i] = value;
            }

            initialized = true;
        }

        /// <summary>Initializes the polynomial.</summary>
        /// <param name="polynomial">The polynomial to use</param>
        public static void Init(int polynomial)
        {
            // If the int is seen as a signed number, there will be no unexpected results.
            byte[] bytes = BitConverter.GetBytes(polynomial);

            // BitConverter reinterprets the same 32 bits, so for example -1 becomes 0xFFFFFFFF
            // rather than failing.
            uint number = BitConverter.ToUInt32(bytes, 0);

            Init(number);
        }

        /// <summary>Initializes the polynomial.</summary>
        /// <param name="polynomial">The polynomial to use.</param>
        public static void Init(long polynomial)
        {
            // Convert to uint
            // There is no worry with casting to an unsigned, as the 32 lsb will still be the uint
            // And there should not be sign bits.
            uint number = (uint)(polynomial & 0x00000000FFFFFFFF);

            Init(number);
        }

        /// <summary>Initializes the polynomial.</summary>
        public static void Init()
        {
            Init(standardPolynomial);
        }

        /// <summary>Calculates the CRC32 for the given data. No encoding is used.</summary>
        /// <param name="data">Bytes to calculate</param>
        /// <returns>The CRC32 for the data as an unsigned integer</returns>
        public static uint ComputeCrc32(byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            AssureInitialized();

            uint result;
            uint dataLength = (uint)data.Length;
            uint index;
            // The register starts as all ones and is inverted at the end; for empty data the
            // result is 0.
            uint value = 0xFFFFFFFF;

            for (index = 0; index < dataLength; index++)
            {
                // The table processes a whole byte per step: the low byte of the register XOR the
                // data byte selects the entry.
                value = (value >> 8) ^ table[(data[index] ^ value) & 0xFF];
            }

            result = value ^ 0xFFFFFFFF; // Final xor for CRC32

            return result;
        }

        /// <summary>"Computes the crc32.</summary>
        /// <param name="data">The data.</param>
        /// <param name="arrayLength">The array length.</param>
        /// <returns>The crc32 integer.</returns>
        public static uint ComputeCrc32(byte[] data, uint arrayLength)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            // Only the first arrayLength bytes are copied; a length larger than data throws
            // IndexOutOfRangeException.
            byte[] array = new byte[arrayLength];

            for (uint i = 0; i < arrayLength; i++)
            {
                array[i] = data[i];
            }

            return ComputeCrc32(array);
        }

        /// <summary>Calculates the CRC32 for a string, using ASCII encoding.</summary>
        /// <param name="data">The string to calculate the CRC32 for.</param>
        /// <returns>An unsigned int value containing the CRC32</returns>
        public static uint ComputeCrc32(string data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            // ASCII turns every non-ASCII character into '?', so different strings can give the
            // same CRC.
            return ComputeCrc32(data, Encoding.ASCII);
        }

        /// <summary>Calculates the CRC32 for a string, using the given encoding.</summary>
        /// <param name="data">The string to calculate the CRC32 for.</param>
        /// <param name="encoding">The encoding used to create the bytes from the string</param>
        /// <returns>An unsigned int value containing the CRC32</returns>
        public static uint ComputeCrc32(string data, Encoding encoding)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            if (encoding == null)
            {
                throw new ArgumentNullException("encoding");
            }

            // Convert string to bytes
            byte[] bytes = encoding.GetBytes(data);

            return ComputeCrc32(bytes);
        }
    }
}
