using System.Collections.Generic;
using WindowsClientApi.Common.AlarmHandling;
using WindowsClientApi.Common.DetailedLogHandling;
using WindowsClientApi.Common.LogHandling.Dtos;
using WindowsClientApi.Services.Common;
using WindowsClientApi.Services.RuleHandling.Triggers;

namespace CA.Core.LogTranslation
{
    /// <summary>
    /// Turns detailed log entries into text in the current UI culture, and finds the log, alarm,
    /// system event, job and category types whose text contains a filter.
    /// </summary>
    public interface ILogTranslator
    {
        string ToDescription(IDictionary<LogKey, string> keys, DetailedLogType detailedLogType);

        IReadOnlyCollection<AlarmType> FindAlarmTypes(string f);

        IReadOnlyCollection<SystemEventTrigger> FindSystemEventTriggers(string f);

        IReadOnlyCollection<DetailedLogType> FindDetailedLogTypes(string f);

        IReadOnlyCollection<LogCategoryType> FindCategory(string f);

        IReadOnlyCollection<JobType> FindJobTypes(string f);

        string ToCategory(LogCategoryType category);
    }
}
