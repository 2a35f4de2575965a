/*
 * Reads the computer system's OEM string array through a management query and returns it as a
 * list. It gives an empty list when the query yields no rows or when the array is null or empty.
 */
using System.Collections.Generic;
using System.Linq;
using CA.Core.OS;

namespace CA.Core.Nvr.Private
{
    /// <summary>
    /// Provides BIOS access to the native string region.
    /// </summary>
    internal class BiosAccess : IBiosAccess
    {
        private const string Table = "Win32_ComputerSystem";
        private const string Column = "OEMStringArray";

        private readonly ManagementObjectQuery<string[]> managementObjectQuery;

        public BiosAccess()
        {
            managementObjectQuery = new ManagementObjectQuery<string[]>(Table, Column);
        }

        public IList<string> ReadOemStringArray()
        {
            var results = managementObjectQuery.TryGet();
            if (!results.Any())
            {
                return new List<string>();
            }

            // Only the first row is used; any further rows the query returns are ignored.
            var strings = results[0];
            if (strings != null && strings.Length > 0)
            {
                return strings.ToList();
            }

            return new List<string>();
        }
    }
}
