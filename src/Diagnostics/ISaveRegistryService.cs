namespace CA.Core.Diagnostics
{
    /// <summary>
    /// Saves the product's registry settings to a temporary file through reg.exe.
    /// </summary>
    public interface ISaveRegistryService
    {
        bool TrySaveTelvonexServerRegistry(string[] excludedRegistryKeysFilter, out string tempFile);
    }
}
