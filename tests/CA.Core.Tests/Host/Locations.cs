namespace CA.Core.Tests.Host
{
    using System.IO;

    using CA.Core.ApplicationSettings;

    /// <summary>The host program's folders, all under one folder in the temp directory.</summary>
    public class Locations : ILocations
    {
        private static readonly string Root = Path.Combine(Path.GetTempPath(), "CA.Core.Tests");

        private static string At(params string[] parts) => Path.Combine(Root, Path.Combine(parts));

        public string ServiceControlLogsFolderPathCurrentVersion => At("Logs", "ServiceControl");
        public string ApplicationAssemblyDirectory => Path.GetDirectoryName(typeof(Locations).Assembly.Location);
        public string ClientLogsFolderPathCurrentVersion => At("Logs", "Client");
        public string ClientDialogSettingsFilePathCurrentVersion => At("Client", "DialogSettings.xml");
        public string ClientSettingsFilePathCurrentVersion => At("Client", "Settings.xml");
        public string HotkeySettingsFilePath => At("Client", "Hotkeys.xml");
        public string ClientSettingsFolderPathCurrentVersion => At("Client");
        public string TelvonexPlayerFileName => "TelvonexPlayer.exe";
        public string FirmwareFilesFolderPath => At("Firmware");
        public string ServerLogsFolderPathCurrentVersion => At("Logs", "Server");
        public string InstallationLogFolderPathCurrentVersion => At("Logs", "Installation");
        public string UnversionedServerApplicationPath => At("Server");
        public string ServerConfigurationFolderPath => At("Server", "Configuration");
        public string ServerDatabasesFilePath => At("Server", "Databases");
        public string FirebirdInternalFilePath => At("Server", "Firebird");
        public string PostgreSqlDataPath => At("PostgreSql", "Data");
        public string PostgreSqlInstallationPath => At("PostgreSql");
        public string PostgreSqlLogPath => At("PostgreSql", "Logs");
        public string GetUserAppSettingsFilePathCurrentVersion(string id) => At("UserSettings", id + ".config");
        public string UserAppSettingsFolderPathCurrentVersion => At("UserSettings");
        public string LicenseAgreementFilePath => At("License.rtf");
        public string PrivatePrerecordedVideosDirectory => At("Prerecorded");
        public string DatabaseMaintainerLogDirectory => At("Logs", "DatabaseMaintainer");
        public string ComponentFolderPath => At("Components");
        public string ComponentInstalledFolderPath => At("Components", "Installed");
        public string DeviceTemplateDirectory => At("DeviceTemplates");
        public string ComponentDataPath => At("Components", "Data");
        public string ComponentInstallationPath => At("Components", "Installation");
        public string ServerInstallationPath => At("Server", "Installation");
        public string ProductDataPath => At("ProductData");
        public string CustomVersionedProductDataPath(string versionString) => At("ProductData " + versionString);
        public string CurrentWinUserLocalSettingsFolderPathWithVersionNumber => At("LocalSettings", "5.12.3");
        public string CurrentWinUserLocalSettingsFolderPath => At("LocalSettings");
        public string Log4NetConfigPath => At("log4net.config");
        public string ServiceControlFilesPath => At("ServiceControl");
        public string SystemReportFilesPath => At("SystemReport");
    }
}
