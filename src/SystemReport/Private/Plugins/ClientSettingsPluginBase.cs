/*
 * A base for plugins that add client settings to a report. It copies the XML files from the
 * current-version client settings folder into a "ClientSettings" subfolder. If the copy throws a
 * non-fatal exception, it writes an error text file in the report root and rethrows, so the caller
 * still sees the failure. Derived classes can override AddToReportAsync to add more steps.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.Core.Logging;
using Telvonex.SystemReport;
using CA.Core.ApplicationSettings;
using IFileSystemOperations = Telvonex.SystemReport.Utilities.IFileSystemOperations;

namespace CA.Core.SystemReport.Private.Plugins
{
    public abstract class ClientSettingsPluginBase : ISystemReportPlugin
    {
        private const string ClientSettingsName = "ClientSettings";
        private const string ClientSettingsErrorFileName = "client_settings_error.txt";
        private const string FailureMessage = "Could not create report of client settings";

        private readonly string clientSettingsPath;

        private readonly IFileSystemOperations fileSystemOperations;
        /// <summary>
        /// The pattern is unanchored, so as a regex search it also finds names that merely contain
        /// ".xml", such as "a.xml.bak".
        /// </summary>
        private static readonly Regex XmlFilter = new Regex(@".+\.xml");

        protected ClientSettingsPluginBase(ILocations locations,
            IFileSystemOperations fileSystemOperations)
        {
            // The source folder is read once, at construction, and is not looked up again for each
            // report.
            this.clientSettingsPath = locations.ClientSettingsFolderPathCurrentVersion;
            this.fileSystemOperations = fileSystemOperations;
        }

        public virtual async Task AddToReportAsync(ReportParameters reportParameters, CancellationToken ct)
        {
            // Virtual, so a subclass can extend this step.
            await AddClientSettingsToReportAsync(reportParameters.DestinationFolder, ct);
        }

        private async Task AddClientSettingsToReportAsync(string destinationFolder, CancellationToken ct)
        {
            var clientSettingsSubFolder = Path.Combine(destinationFolder, ClientSettingsName);

            // The subfolder is created outside the try, so a failure here is not turned into the
            // error file.
            fileSystemOperations.CreateDirectoryIfNotExists(clientSettingsSubFolder);

            try
            {
                await fileSystemOperations.CopyFilesAsync(clientSettingsPath, clientSettingsSubFolder, XmlFilter, ct);
            }
            catch (Exception ex) when (ex.IsNotFatal())
            {
                // The error marker goes in the report root, next to the ClientSettings folder
                // rather than inside it.
                var clientSettingsErrorFile = Path.Combine(destinationFolder, ClientSettingsErrorFileName);
                Log.Debug($"Error writing client settings to system report, creating file {clientSettingsErrorFile}");
                fileSystemOperations.TryCreateTextFile(clientSettingsErrorFile, FailureMessage);
                // Rethrowing keeps the original exception and stack; the error file is only an
                // extra trace left in the report.
                throw;
            }
        }
    }
}
