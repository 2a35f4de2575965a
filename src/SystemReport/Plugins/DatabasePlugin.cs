/*
 * Copies a fixed list of database files into the report's destination folder, each under its own
 * file name. All copies are started together and the method finishes once every copy task has
 * completed. Subclasses supply the file paths through the constructor.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.SystemReport;
using Telvonex.SystemReport.Utilities;

namespace CA.Core.SystemReport.Plugins
{
	/// <summary>
	/// Copies database files to the clients system report
	/// </summary>
	public abstract class DatabasePlugin : ISystemReportPlugin
	{
		private readonly IFileSystemOperations fileSystemOperations;
		private readonly IReadOnlyList<string> databaseFiles;

		protected DatabasePlugin(IFileSystemOperations fileSystemOperations, params string[] databaseFiles)
		{
			this.fileSystemOperations = fileSystemOperations;
			this.databaseFiles = databaseFiles;
		}

		/// <inheritdoc />
		public async Task AddToReportAsync(ReportParameters reportParameters, CancellationToken ct)
		{
			string destinationFolder = reportParameters.DestinationFolder;
			// Task.WhenAll waits for every copy and then faults with the exceptions of any that
			// failed. Two source paths with the same file name target the same destination file.
			await Task.WhenAll(databaseFiles.Select(databaseFile =>
			{
				string fileName = Path.GetFileName(databaseFile);
				// Path.GetFileName returns null only for a null path, so such an entry is skipped
				// with a completed task.
				if (fileName == null)
				{
					return Task.CompletedTask;
				}

				string destinationFile = Path.Combine(destinationFolder, fileName);
				return fileSystemOperations.CopyFileAsync(databaseFile, destinationFile, false, ct);
			}));
		}
	}
}
