namespace CA.Core.Nvr;

/// <summary>
/// Immutable result of NVR detection; Model is empty when IsTelvonexNvr is false.
/// </summary>
public class NvrInformation
{
    public NvrInformation(
        string model,
        string serial,
        string name,
        string vendor,
        bool isTelvonexNvr)
    {
        Model = model;
        Serial = serial;
        Name = name;
        Vendor = vendor;
        IsTelvonexNvr = isTelvonexNvr;
    }

    public string Serial { get; }
    public string Name { get; }
    public string Vendor { get; }
    public string Model { get; }
    public bool IsTelvonexNvr { get; }
}
