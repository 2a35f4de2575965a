namespace CA.Core.RegistryAccess.Configuration
{
    /// <summary>
    /// Names of the server's registry entries that hold secrets, which the system report leaves out.
    /// </summary>
    public static class AcsServerRegistryKeys
    {
        public const string ProtectedSubKey = "Protected";

        public const string ExternalApiKeyValueName = "ExternalApiKey";

        public const string DataEncryptionKeyValueName = "DataEncryptionKey";

        public const string DevelopmentDataEncryptionKeyValueName = "DevelopmentDataEncryptionKey";
    }
}
