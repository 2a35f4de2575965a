namespace CA.Core.Diagnostics
{
    /// <summary>
    /// Reads the product's machine-wide registry branches into one text.
    /// </summary>
    public interface IRegistryReadService
    {
        bool TryReadTelvonexCameraStationRegistry(string[] excludedRegistryKeyFilters, string[] excludedRegistryValueNameFilters, out string registryContent);
    }
}
