/*
 * Reads the OEMStringArray column of Win32_ComputerSystem through ManagementObjectQuery and wraps
 * the first row's strings in an OemStringsContainer.
 */
using System.Collections.Generic;
using System.Linq;
using CA.Core.OS;

namespace CA.Core.Nvr.Private;

internal class ModelAccess : IModelAccess
{
    private const string Table = "Win32_ComputerSystem";
    private const string Column = "OEMStringArray";
    private readonly ManagementObjectQuery<string[]> managementObjectQuery;

    public ModelAccess()
    {
        managementObjectQuery = new ManagementObjectQuery<string[]>(Table, Column);
    }

    public OemStringsContainer ReadOemString()
    {
        var result = managementObjectQuery.TryGet();

        // No rows, a null array and an empty array all produce a container holding an empty list
        // rather than null.
        if (!result.Any())
            return new OemStringsContainer(new List<string>());

        var oemStrings = result[0];
        if (oemStrings is not { Length: > 0 })
            return new OemStringsContainer(new List<string>());

        return new OemStringsContainer(oemStrings.ToList());
    }
}
