namespace CA.Core.Tests.Host
{
    using System.IO;

    using CA.Core.ApplicationSettings;

    /// <summary>
    /// The host program's folders, all under one temporary root for the tests.
    /// </summary>
    public class Locations : ILocations
    {
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "CA.Core.Tests.Locations");

        public string ServiceControlLogsFolderPathCurrentVersion => Path.Combine(Root, nameof(ServiceControlLogsFolderPathCurrentVersion));
        public string ApplicationAssemblyDirectory => Path.Combine(Root, nameof(ApplicationAssemblyDirectory));
        public string ClientLogsFolderPathCurrentVersion => Path.Combine(Root, nameof(ClientLogsFolderPathCurrentVersion));
        public string ClientDialogSettingsFilePathCurrentVersion => Path.Combine(Root, nameof(ClientDialogSettingsFilePathCurrentVersion));
        public string ClientSettingsFilePathCurrentVersion => Path.Combine(Root, nameof(ClientSettingsFilePathCurrentVersion));
        public string HotkeySettingsFilePath => Path.Combine(Root, nameof(HotkeySettingsFilePath));
        public string ClientSettingsFolderPathCurrentVersion => Path.Combine(Root, nameof(ClientSettingsFolderPathCurrentVersion));
        public string TelvonexPlayerFileName => Path.Combine(Root, nameof(TelvonexPlayerFileName));
        public string FirmwareFilesFolderPath => Path.Combine(Root, nameof(FirmwareFilesFolderPath));
        public string ServerLogsFolderPathCurrentVersion => Path.Combine(Root, nameof(ServerLogsFolderPathCurrentVersion));
        public string InstallationLogFolderPathCurrentVersion => Path.Combine(Root, nameof(InstallationLogFolderPathCurrentVersion));
        public string UnversionedServerApplicationPath => Path.Combine(Root, nameof(UnversionedServerApplicationPath));
        public string ServerConfigurationFolderPath => Path.Combine(Root, nameof(ServerConfigurationFolderPath));
        public string ServerDatabasesFilePath => Path.Combine(Root, nameof(ServerDatabasesFilePath));
        public string FirebirdInternalFilePath => Path.Combine(Root, nameof(FirebirdInternalFilePath));
        public string PostgreSqlDataPath => Path.Combine(Root, nameof(PostgreSqlDataPath));
        public string PostgreSqlInstallationPath => Path.Combine(Root, nameof(PostgreSqlInstallationPath));
        public string PostgreSqlLogPath => Path.Combine(Root, nameof(PostgreSqlLogPath));
        public string UserAppSettingsFolderPathCurrentVersion => Path.Combine(Root, nameof(UserAppSettingsFolderPathCurrentVersion));
        public string LicenseAgreementFilePath => Path.Combine(Root, nameof(LicenseAgreementFilePath));
        public string PrivatePrerecordedVideosDirectory => Path.Combine(Root, nameof(PrivatePrerecordedVideosDirectory));
        public string DatabaseMaintainerLogDirectory => Path.Combine(Root, nameof(DatabaseMaintainerLogDirectory));
        public string ComponentFolderPath => Path.Combine(Root, nameof(ComponentFolderPath));
        public string ComponentInstalledFolderPath => Path.Combine(Root, nameof(ComponentInstalledFolderPath));
        public string DeviceTemplateDirectory => Path.Combine(Root, nameof(DeviceTemplateDirectory));
        public string ComponentDataPath => Path.Combine(Root, nameof(ComponentDataPath));
        public string ComponentInstallationPath => Path.Combine(Root, nameof(ComponentInstallationPath));
        public string ServerInstallationPath => Path.Combine(Root, nameof(ServerInstallationPath));
        public string ProductDataPath => Path.Combine(Root, nameof(ProductDataPath));
        public string CurrentWinUserLocalSettingsFolderPathWithVersionNumber => Path.Combine(Root, nameof(CurrentWinUserLocalSettingsFolderPathWithVersionNumber));
        public string CurrentWinUserLocalSettingsFolderPath => Path.Combine(Root, nameof(CurrentWinUserLocalSettingsFolderPath));
        public string Log4NetConfigPath => Path.Combine(Root, nameof(Log4NetConfigPath));
        public string ServiceControlFilesPath => Path.Combine(Root, nameof(ServiceControlFilesPath));
        public string SystemReportFilesPath => Path.Combine(Root, nameof(SystemReportFilesPath));
        public string GetUserAppSettingsFilePathCurrentVersion(string id) => Path.Combine(Root, nameof(GetUserAppSettingsFilePathCurrentVersion), id);
        public string CustomVersionedProductDataPath(string versionString) => Path.Combine(Root, nameof(CustomVersionedProductDataPath), versionString);
    }
}
