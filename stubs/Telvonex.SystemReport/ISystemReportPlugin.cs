// Stand-in for the outside Telvonex.SystemReport.ISystemReportPlugin: one part of a system report. The
// report host finds every plugin in the container and lets each add its files to the report folder.
using System.Threading;
using System.Threading.Tasks;

namespace Telvonex.SystemReport
{
    public interface ISystemReportPlugin
    {
        Task AddToReportAsync(ReportParameters reportParameters, CancellationToken ct);
    }
}
