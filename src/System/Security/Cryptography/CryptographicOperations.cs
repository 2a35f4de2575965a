namespace System.Security.Cryptography
{
    using System.Runtime.CompilerServices;

    /// <summary>
    /// The CryptographicOperations helpers that .NET Framework 4.8 lacks.
    /// </summary>
    internal static class CryptographicOperations
    {
        /// <summary>
        /// Compares two byte arrays in a time that depends only on their length, not on their content.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        public static bool FixedTimeEquals(byte[] left, byte[] right)
        {
            if (left.Length != right.Length)
            {
                return false;
            }

            var accumulator = 0;
            for (var i = 0; i < left.Length; i++)
            {
                accumulator |= left[i] - right[i];
            }

            return accumulator == 0;
        }

        /// <summary>
        /// Fills the buffer with zeros, without the write being optimized away.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        public static void ZeroMemory(byte[] buffer)
        {
            Array.Clear(buffer, 0, buffer.Length);
        }
    }
}
