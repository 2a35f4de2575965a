/*
 * Lists each immediate subfolder of the installed-plugins folder as a DirectoryInfo, one per
 * plugin. A missing folder gives an empty list.
 */
using System.Collections.Generic;
using System.IO;
using Telvonex.Core.DependencyInjection;

namespace CA.Core.Plugins
{
	[SingleInstance]
	public class InstalledPluginEnumerator : IInstalledPluginEnumerator
	{
		public IReadOnlyList<DirectoryInfo> GetPluginDirectories(string installedPluginsFolderPath)
		{
			// A folder that does not exist yet means no plugins are installed, so the method
			// returns an empty list instead of letting Directory.GetDirectories throw.
			if (!Directory.Exists(installedPluginsFolderPath))
			{
				return new List<DirectoryInfo>();
			}

			return Directory.GetDirectories(installedPluginsFolderPath)
							.Convert(path => new DirectoryInfo(path));
		}
	}
}
