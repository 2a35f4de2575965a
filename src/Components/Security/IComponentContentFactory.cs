/*
 * Tries to build component content from a root path, bundled or not.
 */
namespace CA.Core.Components.Security
{
    public interface IComponentContentFactory
    {
        IComponentContent TryCreate(string componentRootPath, bool isBundled);
    }
}
