/*
 * Declares string paths for logs, settings, databases, PostgreSQL, component and product data
 * folders, each read as a property. Two members take an argument instead, so their results vary
 * with the id or version string passed.
 */
namespace CA.Core.ApplicationSettings;

public interface ILocations
{
    string ServiceControlLogsFolderPathCurrentVersion { get; }
    string ApplicationAssemblyDirectory { get; }
    string ClientLogsFolderPathCurrentVersion { get; }
    string ClientDialogSettingsFilePathCurrentVersion { get; }
    string ClientSettingsFilePathCurrentVersion { get; }
    string HotkeySettingsFilePath { get; }
    string ClientSettingsFolderPathCurrentVersion { get; }
    string TelvonexPlayerFileName { get; }
    string FirmwareFilesFolderPath { get; }
    string ServerLogsFolderPathCurrentVersion { get; }
    string InstallationLogFolderPathCurrentVersion { get; }
    string UnversionedServerApplicationPath { get; }
    string ServerConfigurationFolderPath { get; }
    string ServerDatabasesFilePath { get; }
    /// <summary>
    /// The Firebird file path and the three PostgreSQL paths below are separate members, one for
    /// each database location.
    /// </summary>
    string FirebirdInternalFilePath { get; }
    string PostgreSqlDataPath { get; }
    string PostgreSqlInstallationPath { get; }
    string PostgreSqlLogPath { get; }
    /// <summary>
    /// Unlike the folder property below it, this needs an id, so the returned file path differs
    /// from one id to another.
    /// </summary>
    string GetUserAppSettingsFilePathCurrentVersion(string id);
    string UserAppSettingsFolderPathCurrentVersion { get; }
    string LicenseAgreementFilePath { get; }
    string PrivatePrerecordedVideosDirectory { get; }
    string DatabaseMaintainerLogDirectory { get; }
    string ComponentFolderPath { get; }
    /// <summary>
    /// \ProgramData\...\<Component Name>
    /// </summary>
    string ComponentInstalledFolderPath { get; }
    string DeviceTemplateDirectory { get; }
    string ComponentDataPath { get; }
    string ComponentInstallationPath { get; }
    string ServerInstallationPath { get; }

    /// <summary>
    /// C:\ProgramData\...\TELVONEX Camera Station
    /// </summary>
    string ProductDataPath { get; }

    /// <summary>
    /// Unlike ProductDataPath, the result depends on the version string the caller passes.
    /// </summary>
    string CustomVersionedProductDataPath(string versionString);
    /// <summary>
    /// Two variants of the same per-user folder follow: one with a version number and one without.
    /// </summary>
    string CurrentWinUserLocalSettingsFolderPathWithVersionNumber { get; }
    string CurrentWinUserLocalSettingsFolderPath { get; }
    string Log4NetConfigPath { get; }
    string ServiceControlFilesPath { get; }
    string SystemReportFilesPath { get; }
}
