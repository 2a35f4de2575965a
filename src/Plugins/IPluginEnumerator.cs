using System.Collections.Generic;
using System.IO;

namespace CA.Core.Plugins
{
    /// <summary>
    /// Interface to enumerate the installed plugins.
    /// </summary>
    public interface IPluginEnumerator
    {
        /// <summary>
        /// Returns information about the available directories containing plugin files.
        /// </summary>
        IReadOnlyList<DirectoryInfo> GetPluginDirectories();
    }
}
