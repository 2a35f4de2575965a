/*
 * Reads the machine's vendor, identifying number and name from the WMI class
 * Win32_ComputerSystemProduct and returns them as a ComputerSystemProductInfo.
 * ReadDeviceInformation runs the query and then parses the result. A missing-file, WMI or COM
 * error is logged and becomes an all-empty result instead of propagating. Every return path builds
 * a new object, so callers get an instance rather than null.
 */
using System.IO;
using System.Linq;
using System.Management;
using Telvonex.Core.Logging;

namespace CA.Core.Nvr.Private;

internal class DeviceAccess : IDeviceAccess
{
    public ComputerSystemProductInfo ReadDeviceInformation()
    {
        try
        {
            var managementObjectCollection = QueryWmi();

            return ParseResult(managementObjectCollection);
        }
        catch (FileNotFoundException ex)
        {
            // From Microsoft documentation:
            // Returns VBScript error 3 ("File not found-path not found") if unable to locate
            // requested object. This error is likely caused by system corruption, such as
            // a bad or missing DLL or missing WMI MOF files.
            Log.Error("Get - WMI could potentially be corrupt {0}", ex);
            return new ComputerSystemProductInfo(string.Empty, string.Empty, string.Empty);
        }
        catch (ManagementException ex)
        {
            Log.Error("Get - Error when getting management object values. {0}", ex);
            return new ComputerSystemProductInfo(string.Empty, string.Empty, string.Empty);
        }
        catch (System.Runtime.InteropServices.COMException ex)
        {
            Log.Error("Get - Error when getting management object values. {0}", ex);
            return new ComputerSystemProductInfo(string.Empty, string.Empty, string.Empty);
        }
    }

    private static ManagementObjectCollection QueryWmi()
    {
        Log.Debug("Querying WMI for NVR specific device information.");
        // Only the three columns that ParseResult reads are selected.
        using (var searcher = new ManagementObjectSearcher(new ObjectQuery("SELECT Vendor, IdentifyingNumber, Name FROM Win32_ComputerSystemProduct")))
        {
            return searcher.Get();
        }
    }

    private static ComputerSystemProductInfo ParseResult(ManagementObjectCollection managementObjectCollection)
    {
        // Zero rows or several rows both give an all-empty result; for example, two returned rows
        // are logged and neither is used.
        if (managementObjectCollection.Count != 1)
        {
            Log.Info("Unexpected number of items in returned management collection, {0}", managementObjectCollection.Count);
            return new(string.Empty, string.Empty, string.Empty);
        }

        var managementObject = managementObjectCollection.OfType<ManagementObject>().First();
        // Each value is cast directly to string, so a property that WMI reports as null stays null
        // in the result.
        var managementObjectVendor = (string)managementObject["Vendor"];
        var managementObjectIdentifyingNumber = (string)managementObject["IdentifyingNumber"];
        var managementObjectName = (string)managementObject["Name"];
        return new(managementObjectVendor, managementObjectIdentifyingNumber, managementObjectName);
    }
}
