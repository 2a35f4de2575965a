namespace CA.Core.RegistryAccess
{
    /// <summary>
    /// Names of the product's registry values.
    /// </summary>
    public interface IKnownRegistryKeys
    {
        string ServerLanguage { get; }
    }
}
