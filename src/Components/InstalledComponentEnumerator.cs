/*
 * Lists the immediate subdirectories of an installed-components folder as DirectoryInfo objects,
 * and returns an empty list instead of failing when the folder does not exist.
 */
using System.Collections.Generic;
using System.IO;
using Telvonex.Core.DependencyInjection;

namespace CA.Core.Components
{
    [SingleInstance]
    public class InstalledComponentEnumerator : IInstalledComponentEnumerator
    {
        public IReadOnlyList<DirectoryInfo> GetComponentDirectories(string installedComponentsFolderPath)
        {
            if (!Directory.Exists(installedComponentsFolderPath))
            {
                return new List<DirectoryInfo>();
            }

            // Only the top level is listed; nested folders are not included.
            return Directory
                .GetDirectories(installedComponentsFolderPath)
                .Convert(path => new DirectoryInfo(path));
        }
    }
}
