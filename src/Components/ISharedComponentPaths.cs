/*
 * Resolves a component's data path, versioned installation path and unversioned installation path
 * from its context.
 */
namespace CA.Core.Components;

public interface ISharedComponentPaths
{
    string GetComponentDataPath(ComponentContext componentContext);
    
    string GetComponentInstallationPath(ComponentContext componentContext);

    string GetComponentInstallationPathUnversioned(ComponentContext componentContext);
}
