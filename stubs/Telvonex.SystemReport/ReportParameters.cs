// Stand-in for the outside Telvonex.SystemReport.ReportParameters: what the report host hands each plugin
// (the folder the report is gathered in).
namespace Telvonex.SystemReport
{
    public class ReportParameters
    {
        public ReportParameters(string destinationFolder)
        {
            DestinationFolder = destinationFolder;
        }

        public string DestinationFolder { get; }
    }
}
