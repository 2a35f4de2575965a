/*
 * Adds Firebird logs for the server information category. It looks in the "Firebird3_x64" folder
 * under the server installation path. Only if a "firebird.log*" file is there does it create a
 * "Firebird" report subfolder and copy the files that match LogFileRegex.
 */
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.SystemReport;
using CA.Core.ApplicationSettings;
using CA.Core.SystemReport.Attributes;
using IFileSystemOperations = Telvonex.SystemReport.Utilities.IFileSystemOperations;

namespace CA.Core.SystemReport.Private.Plugins
{
	[ServerInformation]
	public class FirebirdLogsPlugin : ISystemReportPlugin
	{
		private const string FirebirdSourceDirectorySubPath = "Firebird3_x64";
		private const string FirebirdDestinationDirectory = "Firebird";
		private const string FirebirdLogSearchPattern = "firebird.log*";
	
		private readonly IFileSystemOperations fileSystemOperations;
		private readonly ILocations locations;

		public FirebirdLogsPlugin(IFileSystemOperations fileSystemOperations, ILocations locations)
		{
			this.fileSystemOperations = fileSystemOperations;
			this.locations = locations;
		}
		
		public async Task AddToReportAsync(ReportParameters reportParameters, CancellationToken ct)
		{
			await AddFirebirdLogsToReportAsync(reportParameters.DestinationFolder, ct);
		}

		private async Task AddFirebirdLogsToReportAsync(string destinationDirectory, CancellationToken ct)
		{
			var firebirdSourceDirectory = Path.Combine(locations.ServerInstallationPath, FirebirdSourceDirectorySubPath);

			// The check and the copy filter differ. "firebird.log.old" satisfies the check but not
			// the regex. Another file such as "other.log" is copied once any firebird.log* file
			// exists.
			if (!fileSystemOperations.EnumerateFiles(firebirdSourceDirectory, FirebirdLogSearchPattern, SearchOption.TopDirectoryOnly).Any())
			{
				// Returning here means no empty Firebird folder is created when there are no logs.
				return;
			}

			// The parameter is reused to hold the subfolder path from this point on.
			destinationDirectory = Path.Combine(destinationDirectory, FirebirdDestinationDirectory);

			fileSystemOperations.CreateDirectoryIfNotExists(destinationDirectory);
			await fileSystemOperations.CopyFilesAsync(firebirdSourceDirectory, destinationDirectory, SystemReportConstants.LogFileRegex, ct);
		}
	}
}
