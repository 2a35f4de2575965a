namespace CA.Core.Nvr;

/// <summary>
/// Tells whether this machine is the vendor's NVR, from its BIOS OEM strings and WMI product data.
/// </summary>
public interface INvrDetectionService
{
    bool IsTelvonexNvr { get; }

    string Serial { get; }

    string Name { get; }

    string Vendor { get; }

    string Model { get; }

    NvrInformation NvrInformation { get; }
}
