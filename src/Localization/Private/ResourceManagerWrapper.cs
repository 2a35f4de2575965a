/*
 * Passes resource-set lookups and release calls straight through to one ResourceManager created
 * for the given resource type. Callers reach that manager only through IResourceManagerWrapper.
 */
using System.Globalization;
using System.Resources;

namespace CA.Core.Localization.Private;

internal class ResourceManagerWrapper : IResourceManagerWrapper
{
    private readonly ResourceManager resourceManager;

    public ResourceManagerWrapper(Type resourceSource)
    {
        this.resourceManager = new ResourceManager(resourceSource);
    }

    public ResourceSet? GetResourceSet(CultureInfo culture, bool createIfNotExists, bool tryParents)
    {
        return this.resourceManager.GetResourceSet(culture, createIfNotExists, tryParents);
    }

    public void ReleaseAllResources()
    {
        this.resourceManager.ReleaseAllResources();
    }
}
