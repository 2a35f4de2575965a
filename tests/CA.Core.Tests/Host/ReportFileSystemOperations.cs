namespace CA.Core.Tests.Host
{
    using Telvonex.SystemReport.Utilities;

    /// <summary>
    /// The report library's file operations, which the host program hands to the report plugins.
    /// </summary>
    public class ReportFileSystemOperations : FileSystemOperations
    {
    }
}
