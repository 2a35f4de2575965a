/*
 * Picks the factory that builds an IComponentContent for a component path: the zip-archive factory
 * for non-bundled components and the bundled factory otherwise, passing the path through
 * unchanged.
 */
namespace CA.Core.Components.Security.Private
{
    internal class ComponentContentFactory : IComponentContentFactory
    {
        private readonly IComponentZipContentFactory componentZipContentFactory;
        private readonly IBundledComponentContentFactory bundledComponentContentFactory;

        public ComponentContentFactory(
            IComponentZipContentFactory componentZipContentFactory,
            IBundledComponentContentFactory bundledComponentContentFactory)
        {
            this.componentZipContentFactory = componentZipContentFactory;
            this.bundledComponentContentFactory = bundledComponentContentFactory;
        }

        /// <summary>
        /// Returns the chosen factory's result as is, so a null from the zip factory, for a missing
        /// or unreadable file, reaches the caller.
        /// </summary>
        public IComponentContent TryCreate(string componentRootPath, bool isBundled)
        {
            if (!isBundled)
            {
                return componentZipContentFactory.Create(componentRootPath);
            }

            return bundledComponentContentFactory.Create(componentRootPath);
        }
    }
}
