/*
 * Holds the vendor, identifying number and name read for this machine; the setters are private, so
 * the values are fixed at construction.
 */
namespace CA.Core.Nvr.Private;

internal class ComputerSystemProductInfo
{
    public ComputerSystemProductInfo(string vendor, string identifyingNumber, string name)
    {
        Vendor = vendor;
        IdentifyingNumber = identifyingNumber;
        Name = name;
    }

    public string Vendor
    {
        get;
        private set;
    }

    public string IdentifyingNumber
    {
        get;
        private set;
    }

    public string Name
    {
        get;
        private set;
    }
}
