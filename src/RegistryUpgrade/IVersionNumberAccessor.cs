namespace CA.Core.RegistryUpgrade
{
    /// <summary>
    /// Reads and writes the stored registry upgrade version of a registry type.
    /// </summary>
    public interface IVersionNumberAccessor
    {
        int GetVersion(RegistryType registryType);

        void SetVersion(int versionNumber, RegistryType registryType);
    }
}
