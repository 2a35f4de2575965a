namespace CA.Core.Nvr.Private
{
    using System;
    using System.Text;

    using Telvonex.Core.Logging;

    /// <summary>
    /// Provides encoding and decoding for NvrProductNames.
    /// </summary>
    public class NvrDecoder : INvrDecoder
    {
        /// <summary>
        /// Encode an NVR product name into a UTF8 format.
        /// </summary>
        /// <param name="productName">The product name to encode.</param>
        /// <returns>The encodedProductName.</returns>
        public string EncodeNvrString(string productName)
        {
            var bytes = Encoding.UTF8.GetBytes(productName);

            return Convert.ToBase64String(bytes);
        }

        /// <summary>
        /// Decode a UTF8 encoded NVR product name.
        /// </summary>
        /// <param name="encodedProductName">The product name to decode.</param>
        /// <returns>The decoded product name.</returns>
        public string DecodeNvrString(string encodedProductName)
        {
            // Input that is not valid Base64 is returned unchanged, so a plain-text product name
            // still parses later.
            try
            {
                var bytes = Convert.FromBase64String(encodedProductName);

                return Encoding.UTF8.GetString(bytes);
            }
            catch (FormatException)
            {
                Log.Info("Failed to decode NVR product name, {0}", encodedProductName);
                return encodedProductName;
            }
        }
    }
}
