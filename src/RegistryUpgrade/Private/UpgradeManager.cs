/*
 * Brings one registry area up to the latest layout version by running a chain of upgrade scripts,
 * each leading from one version to another. Scripts are registered by their starting version.
 * PerformUpgrade reads the stored version, follows the chain to lastVersion, runs the scripts in
 * order and then stores lastVersion.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Telvonex.Core.Logging;
using CA.Core.RegistryUpgrade.Scripts;

namespace CA.Core.RegistryUpgrade.Private
{
    internal class UpgradeManager : IUpgradeManager
    {
        private readonly IVersionNumberAccessor versionNumberAccessor;
        private readonly RegistryType registryType;
        private readonly int lastVersion;

        /// <summary>
        /// Keyed by FromVersion, so adding a second script with the same FromVersion replaces the
        /// first.
        /// </summary>
        private readonly Dictionary<int, IRegistryUpgradeScript> edges = new Dictionary<int, IRegistryUpgradeScript>();

        public UpgradeManager(IVersionNumberAccessor versionNumberAccessor, RegistryType registryType, int lastVersion)
        {
            this.versionNumberAccessor = versionNumberAccessor;
            this.registryType = registryType;
            this.lastVersion = lastVersion;
        }

        public void PerformUpgrade()
        {
            int currentVersion = versionNumberAccessor.GetVersion(registryType);
            Log.Info("Upgrade {0} from version {1} to {2}.", registryType, currentVersion, lastVersion);
            PerformUpgrade(currentVersion, lastVersion);
            // Written only after every script has returned, so a throwing script leaves the old
            // version stored.
            versionNumberAccessor.SetVersion(lastVersion, registryType);
        }

        public void AddTransition(IRegistryUpgradeScript transition)
        {
            edges[transition.FromVersion] = transition;
        }

        private void PerformUpgrade(int fromVersion, int toVersion)
        {
            var path = FindUpgradePath(fromVersion, toVersion);

            foreach (var registryUpgradeScript in path)
            {
                registryUpgradeScript.Upgrade();
            }
        }

        private IList<IRegistryUpgradeScript> FindUpgradePath(int fromVersion, int toVersion)
        {
            var result = new List<IRegistryUpgradeScript>();

            var currentVersion = fromVersion;
            // Example: with scripts 1 to 2 and 2 to 4, a stored version of 1 gives both scripts in
            // that order, 4 gives an empty path, and 3 finds no entry, so the indexer throws
            // KeyNotFoundException.
            while (currentVersion != toVersion)
            {
                var script = edges[currentVersion];
                if (result.Contains(script))
                {
                    throw new InvalidOperationException("Visiting the same node twice.");
                }
                result.Add(script);
                currentVersion = script.ToVersion;
            }

            return result;
        }
    }
}
