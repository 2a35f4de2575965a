/*
 * Reads and writes the stored registry layout version, an integer value named RegistryVersion,
 * under the base path of each of three registry areas.
 */
using System.Collections.Generic;
using CA.Core.RegistryAccess;

namespace CA.Core.RegistryUpgrade.Private
{
    internal class VersionNumberAccessor : IVersionNumberAccessor
    {
        private const int DefaultVersion = 1;
        private const string RegistryVersionKeyName = "RegistryVersion";
        private readonly IDictionary<RegistryType, IRegistryAccessor> pathLookupTable;

        public VersionNumberAccessor(IRegistryAccessorFactory registryAccessorFactory, IKnownRegistryPaths knownRegistryPaths)
        {
            // All three accessors are made once here; the local-machine ones get whichever view
            // the factory's CreateLocal picks.
            IRegistryAccessor serverRegistryLocalMachine = registryAccessorFactory.CreateLocal(knownRegistryPaths.ServerBasePath);
            IRegistryAccessor clientRegistryCurrentUser = registryAccessorFactory.CreateCurrentUser(knownRegistryPaths.ClientBasePath);
            IRegistryAccessor clientRegistryLocalMachine = registryAccessorFactory.CreateLocal(knownRegistryPaths.ClientBasePath);
            pathLookupTable = new Dictionary<RegistryType, IRegistryAccessor>
            {
                {RegistryType.ServerRegistryLocalMachine, serverRegistryLocalMachine},
                {RegistryType.ClientRegistryCurrentUser, clientRegistryCurrentUser},
                {RegistryType.ClientRegistryLocalMachine, clientRegistryLocalMachine}
            };
        }

        public int GetVersion(RegistryType registryType)
        {
            // A missing value, or one the accessor cannot read as an integer, gives DefaultVersion
            // 1; a RegistryType with no entry throws KeyNotFoundException.
            return pathLookupTable[registryType].GetInteger(RegistryVersionKeyName, DefaultVersion);
        }

        public void SetVersion(int versionNumber, RegistryType registryType)
        {
            // Stored as an integer under the same value name, so GetVersion reads it back.
            pathLookupTable[registryType].Set(RegistryVersionKeyName, versionNumber);
        }
    }
}
