namespace CA.Core.RegistryAccess.Private
{
    /// <summary>
    /// The product's registry keys under HKLM/HKCU\SOFTWARE\Telvonex Communications.
    /// </summary>
    internal class KnownRegistryPaths : IKnownRegistryPaths, IKnownRegistryKeys
    {
        private const string CompanyPath = @"SOFTWARE\Telvonex Communications";

        public string ServerBasePath => CompanyPath + @"\TELVONEX Camera Station Server";

        public string ClientBasePath => CompanyPath + @"\TELVONEX Camera Station Client";

        public string CloudServicePath => CompanyPath + @"\TELVONEX Cloud Service";

        public string UpdateServiceAgentPath => CompanyPath + @"\TELVONEX Update Service Agent";

        public string ServerLanguage => "ServerLanguage";
    }
}
