using System.Collections.Generic;
using WindowsClientApi.Common.AlarmHandling;
using WindowsClientApi.Common.LogHandling.Dtos;

namespace CA.Core.LogTranslation
{
    /// <summary>
    /// Turns an alarm into its category title and description in the current UI culture.
    /// </summary>
    public interface IAlarmTranslator
    {
        string ToCategory(AlarmType alarmType, string title, IDictionary<LogKey, string> keys);

        string ToDescription(AlarmType alarmType, string message, IDictionary<LogKey, string> keys);
    }
}
