/*
 * Builds component content from a component's root path.
 */
namespace CA.Core.Components.Security
{
    public interface IComponentZipContentFactory
    {
        IComponentContent Create(string componentRootPath); 
    }

}
