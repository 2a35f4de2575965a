/*
 * Gathers a product's settings files into a system report folder. AddToReportAsync passes the
 * report's destination folder and the product's file version to AddUserSettingsAsync. That method
 * creates a UserSettings subfolder, then copies .xml files from a machine-wide folder keyed by
 * product name and version, followed by .config files from the current user's local settings
 * folder for that version. When the version is null or whitespace, an error text file is written
 * instead and nothing is copied.
 */
using CA.Core.ApplicationSettings;
using CA.Core.Environments;
using CA.Core.SystemReport.Attributes;
using Telvonex.SystemReport;
using Telvonex.SystemReport.Utilities;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using System.Threading;
using System;

namespace CA.Core.SystemReport.Plugins.Private
{
    [ClientInformation]
    internal class UserSettingsPlugin : ISystemReportPlugin
    {
        /// <summary>
        /// Format slots are product name ({0}) then version ({1}); the string is relative and is
        /// later joined to the common application data folder.
        /// </summary>
        private const string UserSettingsPath = "Northwind Vision\\{0}\\{1}\\UserSettings";
        private const string UserSettingsName = "UserSettings";
        private const string UserSettingsErrorFileName = "user_settings_error.txt";
        private const string FailedToParseVersion = "Could not parse installed program version";

        private readonly IProductInformation productInformation;
        private readonly IFileSystemOperations fileSystemOperations;
        /// <summary>
        /// Passed to CopyFilesAsync to choose which files in the machine-wide folder are copied;
        /// configFilter plays the same role for the per-user folder.
        /// </summary>
        private readonly Regex xmlFilter = new Regex(@".+\.xml");
        private readonly Regex configFilter = new Regex(@".+\.config");

        public UserSettingsPlugin(IProductInformation productInformation, IFileSystemOperations fileSystemOperations)
        {
            this.productInformation = productInformation;
            this.fileSystemOperations = fileSystemOperations;
        }

        public async Task AddToReportAsync(ReportParameters reportParameters, CancellationToken ct)
        {
            await AddUserSettingsAsync(reportParameters.DestinationFolder, productInformation.FileVersion, ct);
        }

        private async Task AddUserSettingsAsync(string destinationFolder, string version, CancellationToken ct)
        {
            var destination = Path.Combine(destinationFolder, UserSettingsName);
            // Runs before the version check, so the report gets the UserSettings folder even when
            // the version is missing and no files are copied.
            fileSystemOperations.CreateDirectoryIfNotExists(destination);

            if (string.IsNullOrWhiteSpace(version))
            {
                // The error file goes in the report root, not in the UserSettings subfolder.
                var userSettingsError = Path.Combine(destinationFolder, UserSettingsErrorFileName);
                fileSystemOperations.TryCreateTextFile(userSettingsError, FailedToParseVersion);
                return;
            }

            // Get the user settings path for the version we are running
            var userSettingsPath = BuildUserSettingsPath(version);
            var appDataSettingsPath = BuildAppDataSettingsPath(version);

            await fileSystemOperations.CopyFilesAsync(userSettingsPath, destination, xmlFilter, ct);
            // Awaited in turn, so the .config copy starts only after the .xml copy finishes, and
            // both copies use the same target folder.
            await fileSystemOperations.CopyFilesAsync(appDataSettingsPath, destination, configFilter, ct);
        }

        private string BuildUserSettingsPath(string version)
        {
            // Example: product "X" and version "1.2.3" give "...\X\1.2.3\UserSettings"; the
            // invariant culture keeps the formatting independent of the machine's locale.
            var userSettingsPath = string.Format(CultureInfo.InvariantCulture, UserSettingsPath,
                productInformation.ProductName, version);

            return Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData),
                userSettingsPath);
        }

        private string BuildAppDataSettingsPath(string version)
        {
            // Example: product "X" and version "1.2.3" give "<CompanyName>\X Client\1.2.3" under the
            // current user's local application data folder, where UpgradableSettingsProvider writes
            // user.config.
            return Path.Combine(TelvonexEnvironment.CurrentWinUserLocalSettingsFolderPath, version);
        }
    }
}
