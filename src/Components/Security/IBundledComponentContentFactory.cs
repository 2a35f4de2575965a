/*
 * Builds component content from a bundled component's root folder.
 */
namespace CA.Core.Components.Security
{
    public interface IBundledComponentContentFactory
    {
        IComponentContent Create(string componentRootFolderPath);
    }
}
