namespace CA.Core.Nvr;

/// <summary>
/// Encodes and decodes the NVR product name stored in the BIOS OEM strings.
/// </summary>
public interface INvrDecoder
{
    string EncodeNvrString(string productName);

    string DecodeNvrString(string encodedProductName);
}
