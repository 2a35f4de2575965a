using System;
using System.Text;
using Telvonex.Core.Logging;

namespace CA.Core.Nvr;

public class NvrDecoder : INvrDecoder
{
    /// <summary>
    /// Base64 of the UTF-8 bytes, e.g. "AB" becomes "QUI=".
    /// </summary>
    public string EncodeNvrString(string productName)
    {
        return Convert.ToBase64String(Encoding.UTF8.GetBytes(productName));
    }

    /// <summary>
    /// Returns the input unchanged when it is not valid Base64, so callers can pass either encoded
    /// or plain text.
    /// </summary>
    public string DecodeNvrString(string encodedProductName)
    {
        try
        {
            var rawProductName = Convert.FromBase64String(encodedProductName);
            return Encoding.UTF8.GetString(rawProductName);
        }
        // Catching the exception here since we can't rely on the result being encoded when this method is called
        catch (FormatException)
        {
            Log.Info("Failed to decode NVR product name, {0}", encodedProductName);
            return encodedProductName;
        }
    }
}
