/*
 * Adds the certificate authority file and the server certificate file to a "Certificates"
 * subfolder of the report. A missing source file, or a copy that reports it was not performed,
 * only logs a warning, so the report still gets whichever files succeed. The attribute places the
 * plugin in the server information category.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.Core.Logging;
using Telvonex.SystemReport;
using CA.Core.Certificates;
using CA.Core.SystemReport.Attributes;
using IFileSystemOperations = Telvonex.SystemReport.Utilities.IFileSystemOperations;

namespace CA.Core.SystemReport.Private.Plugins;

[ServerInformation]
sealed internal class CertificateFilesPlugin : ISystemReportPlugin
{
	private const string CertificatesDirectory = "Certificates";
    private readonly IFileSystemOperations fileSystemOperations;
    private readonly ICertificateLocations certificateLocations;
    
    public CertificateFilesPlugin(IFileSystemOperations fileSystemOperations, ICertificateLocations certificateLocations)
    {
		this.fileSystemOperations = fileSystemOperations;
		this.certificateLocations = certificateLocations;
    }

    public async Task AddToReportAsync(ReportParameters reportParameters, CancellationToken ct)
    {
        string destinationDirectory = Path.Combine(reportParameters.DestinationFolder, CertificatesDirectory);
        
        // The subfolder is created before any copy, so it exists even when both files are skipped.
        fileSystemOperations.CreateDirectoryIfNotExists(destinationDirectory);

        // The two copies run one after the other; a skipped first file does not stop the second.
        await CopyFileAsync(certificateLocations.CertificateAuthorityFile, destinationDirectory, ct);
        await CopyFileAsync(certificateLocations.ServerCertificateFile, destinationDirectory, ct);
    }
    
    private async Task CopyFileAsync(string sourceFilePath, string destinationDirectory, CancellationToken ct)
    {
	    // The existence check comes before the copy, so a missing file produces a clear warning
	    // instead of a copy result.
	    if (!fileSystemOperations.FileExists(sourceFilePath))
	    {
		    Log.Warn($"Certificate file '{sourceFilePath}' does not exist and will be skipped.");
		    return;
	    }
	    
	    // The copy keeps the source file name inside the destination subfolder.
	    var fileName = Path.GetFileName(sourceFilePath);
	    var destinationFilePath = Path.Combine(destinationDirectory, fileName);
	    
	    // A false result is logged and not thrown, so AddToReportAsync carries on.
	    bool performed = await fileSystemOperations.CopyFileAsync(sourceFilePath, destinationFilePath, false, ct);

	    if (!performed)
	    {
		    Log.Warn($"Failed to copy certificate file '{sourceFilePath}' to '{destinationFilePath}'.");
	    }
    }
}
