/*
 * Copies the update service agent's logs from its folder under the all-users application data
 * folder into an "Update Service Agent" report subfolder. Subfolders of the source are included,
 * and file names are filtered by UpdateServiceAgentLogRegex.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.SystemReport;
using CA.Core.SystemReport.Attributes;
using IFileSystemOperations = Telvonex.SystemReport.Utilities.IFileSystemOperations;

namespace CA.Core.SystemReport.Private.Plugins;

/// <summary>
/// UpdateServiceAgentLogsPlugin is responsible for adding the TELVONEX Update Service Agent logs to the system report.
/// </summary>
[ServerInformation]
internal class UpdateServiceAgentLogsPlugin : ISystemReportPlugin
{
    /// <summary>
    /// This path is relative and is combined with CommonApplicationData at run time.
    /// </summary>
    private const string UpdateServiceAgentLogsPath = @"Telvonex Communications\TELVONEX Update Service Agent";
	private readonly IFileSystemOperations fileSystemOperations;

	public UpdateServiceAgentLogsPlugin(IFileSystemOperations fileSystemOperations)
	{
		this.fileSystemOperations = fileSystemOperations;
	}

	public async Task AddToReportAsync(ReportParameters reportParameters, CancellationToken ct)
	{
		await AddUpdateServiceAgentLogsAsync(reportParameters.DestinationFolder, ct);
	}

	private async Task AddUpdateServiceAgentLogsAsync(string destinationFolder, CancellationToken ct)
	{
		var allUsersTelvonexUpLogsPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), UpdateServiceAgentLogsPath);
		// The subfolder name contains spaces and is written inline rather than as a constant.
		string updateServiceAgentSubFolderPath = Path.Combine(destinationFolder, "Update Service Agent");

		fileSystemOperations.CreateDirectoryIfNotExists(updateServiceAgentSubFolderPath);
		// Unlike the other plugins, this copy also walks the subfolders of the source, with the
		// same name filter applied.
		await fileSystemOperations.CopyFilesIncludingSubfoldersAsync(allUsersTelvonexUpLogsPath, updateServiceAgentSubFolderPath, SystemReportConstants.UpdateServiceAgentLogRegex, ct);
	}
}
