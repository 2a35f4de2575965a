// Stand-in for the outside WindowsClientApi.Services.Common.JobType: the kinds of long-running server job; a log entry carries one as its integer value (CA.Core names no member).
namespace WindowsClientApi.Services.Common
{
    public enum JobType
    {
    }
}
