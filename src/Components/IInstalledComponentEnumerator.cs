/*
 * Lists component directories found under an installed-components folder path.
 */
using System.Collections.Generic;
using System.IO;

namespace CA.Core.Components;

public interface IInstalledComponentEnumerator
{
    IReadOnlyList<DirectoryInfo> GetComponentDirectories(string installedComponentsFolderPath);
}
