// Stand-in for the outside WindowsClientApi.Common.LogHandling.Dtos.LogCategoryType: the category of a log entry.
namespace WindowsClientApi.Common.LogHandling.Dtos
{
    public enum LogCategoryType
    {
        Undefined,
        Info,
        Error,
    }
}
