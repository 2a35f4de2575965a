/*
 * Lists the immediate subdirectories of the plugin install folder given by ILocations, each as a
 * DirectoryInfo.
 */
using Telvonex.Core.DependencyInjection;
using CA.Core.ApplicationSettings;
using System;
using System.Collections.Generic;
using System.IO;

namespace CA.Core.Plugins
{
    /// <summary>
    /// Class to enumerate the installed plugins.
    /// </summary>
    [SingleInstance]
    public class PluginEnumerator : IPluginEnumerator
    {
        private readonly ILocations locations;

        /// <summary>
        /// Creates a new instance of <see cref="PluginEnumerator"/>
        /// </summary>
        public PluginEnumerator(ILocations locations)
        {
            this.locations = locations;
        }
        public IReadOnlyList<DirectoryInfo> GetPluginDirectories()
        {
            // Directory.GetDirectories throws on a folder that does not exist, so this check
            // returns an empty list instead.
            if (!Directory.Exists(locations.PluginInstalledFolderPath))
                return new List<DirectoryInfo>();

            // Only the top level is searched, and files in the root folder are ignored.
            return Directory.GetDirectories(locations.PluginInstalledFolderPath).Convert(path => new DirectoryInfo(path));
        }
    }
}
