/*
 * Derives the folders of each component beneath the configured data and installation roots.
 */
using System.IO;
using CA.Core.ApplicationSettings;

namespace CA.Core.Components.Private;

internal class SharedComponentPaths : ISharedComponentPaths
{
    private readonly ILocations locations;

    public SharedComponentPaths(ILocations locations)
    {
        this.locations = locations;
    }

    public string GetComponentDataPath(ComponentContext componentContext)
    {
        // A null name becomes empty, so the data root itself is returned.
        return Path.Combine(locations.ComponentDataPath, componentContext.ComponentName ?? "");
    }

    public string GetComponentInstallationPath(ComponentContext componentContext)
    {
        // The folder name is the component name and version joined by a space; for example, Foo
        // with version 1.2 gives Foo 1.2 under the installation root.
        return Path.Combine(locations.ComponentInstallationPath, $"{componentContext.ComponentName} {componentContext.ComponentVersion}");
    }

    public string GetComponentInstallationPathUnversioned(ComponentContext componentContext)
    {
        return Path.Combine(locations.ComponentInstallationPath, componentContext.ComponentName ?? "");
    }
}
