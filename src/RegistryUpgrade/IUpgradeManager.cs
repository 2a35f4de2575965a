using CA.Core.RegistryUpgrade.Scripts;

namespace CA.Core.RegistryUpgrade
{
    /// <summary>
    /// Runs the chain of registry upgrade scripts from the stored version to the last version.
    /// </summary>
    public interface IUpgradeManager
    {
        void PerformUpgrade();

        void AddTransition(IRegistryUpgradeScript transition);
    }
}
