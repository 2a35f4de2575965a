namespace CA.Core.RegistryUpgrade.Scripts
{
    /// <summary>
    /// One upgrade step, from FromVersion to ToVersion.
    /// </summary>
    public interface IRegistryUpgradeScript
    {
        int FromVersion { get; }

        int ToVersion { get; }

        void Upgrade();
    }
}
