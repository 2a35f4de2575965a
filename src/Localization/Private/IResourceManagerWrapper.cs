using System.Globalization;
using System.Resources;

namespace CA.Core.Localization.Private
{
    internal interface IResourceManagerWrapper
    {
        ResourceSet GetResourceSet(CultureInfo culture, bool createIfNotExists, bool tryParents);

        void ReleaseAllResources();
    }
}
