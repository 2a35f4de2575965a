namespace CA.Core.RegistryAccess
{
    /// <summary>
    /// The product's registry base paths, relative to the hive.
    /// </summary>
    public interface IKnownRegistryPaths
    {
        string ServerBasePath { get; }

        string ClientBasePath { get; }

        string CloudServicePath { get; }

        string UpdateServiceAgentPath { get; }
    }
}
