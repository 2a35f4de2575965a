/*
 * Copies the installed product's client settings XML files from the common application data folder
 * into a ClientSettings subfolder of the report. The source folder is built from the product name
 * and file version. When the version is blank, an error text file is written to the report instead
 * and nothing is copied. Before copying, the files in the source folder are logged, or a warning
 * is logged if the folder is missing.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.Core.Logging;
using Telvonex.SystemReport;
using Telvonex.SystemReport.Utilities;
using CA.Core.ApplicationSettings;
using CA.Core.SystemReport.Attributes;

namespace CA.Core.SystemReport.Plugins.Private
{
	[ClientInformation]
	internal class ClientSettingsPlugin : ISystemReportPlugin
	{
		private const string ClientSettingsPath = @"NorroVo\{0}\{1}";
		private const string ClientSettingsName = @"ClientSettings";
		private const string ClientSettingsErrorFileName = @"client_settings_error.txt";
		private const string FailedToParseVersion = "Could not parse installed program version";
		private readonly IProductInformation productInformation;
		private readonly IFileSystemOperations fileSystemOperations;
		/// <summary>
		/// The pattern is not anchored, so it matches any name with at least one character before
		/// ".xml" anywhere in it, such as "a.xml" or "a.xml.bak".
		/// </summary>
		private readonly Regex xmlFilter = new Regex(@".+\.xml");

		public ClientSettingsPlugin(
			IProductInformation productInformation,
			IFileSystemOperations fileSystemOperations)
		{
			this.productInformation = productInformation;
			this.fileSystemOperations = fileSystemOperations;
		}

		/// <inheritdoc />
		public async Task AddToReportAsync(ReportParameters reportParameters, CancellationToken ct)
		{
			await AddClientSettingsToReportAsync(reportParameters.DestinationFolder, ct);
		}

		private async Task AddClientSettingsToReportAsync(string destinationFolder, CancellationToken ct)
		{
			//Copy Client Settings
			string destinationClientSettingsPath = Path.Combine(destinationFolder, ClientSettingsName);
			Log.Debug($"Destination in report: {destinationClientSettingsPath}");
			// The folder is created before the version check, so the report still gets an empty
			// ClientSettings folder when the version is blank.
			fileSystemOperations.CreateDirectoryIfNotExists(destinationClientSettingsPath);

			Log.Debug($"File version is: {productInformation.FileVersion}");

			if (string.IsNullOrWhiteSpace(productInformation.FileVersion))
			{
				string settingsErrorFilePath = Path.Combine(destinationFolder, ClientSettingsErrorFileName);
				Log.Debug($"Writing error message '{FailedToParseVersion}' to {settingsErrorFilePath}");
				// A failed write is only logged. The report continues without the error file.
				bool writeSuccessful = fileSystemOperations.TryCreateTextFile(settingsErrorFilePath, FailedToParseVersion);
				Log.Debug($"Creating error file success: {writeSuccessful}");
			}
			else
			{
				string versionedPath = string.Format(CultureInfo.InvariantCulture, ClientSettingsPath, productInformation.ProductName, productInformation.FileVersion);
				Log.Debug($"Versioned path: {versionedPath}");
				string clientSettingsPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), versionedPath);

				// Logging is diagnostic only: the copy below is attempted whether or not the
				// folder exists.
				LogClientSettingsFiles(clientSettingsPath);
				await fileSystemOperations.CopyFilesAsync(clientSettingsPath, destinationClientSettingsPath, xmlFilter, ct);
			}
		}

		private void LogClientSettingsFiles(string settingsPath)
		{
			if (fileSystemOperations.DirectoryExists(settingsPath))
			{
				// Lists every file returned for a null filter, one per tab-indented line.
				Log.Debug("Client settings files in " + settingsPath + ":\n\t" + string.Join("\n\t", fileSystemOperations.EnumerateFiles(settingsPath, null)));
			}
			else
			{
				Log.Warn($"Client settings folder '{settingsPath}' does not exist.");
			}
		}
	}
}
