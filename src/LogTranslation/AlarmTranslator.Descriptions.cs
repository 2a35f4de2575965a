using System.Collections.Generic;
using CA.Core.LogTranslation.Private;
using WindowsClientApi.Common.AlarmHandling;

namespace CA.Core.LogTranslation
{
    public partial class AlarmTranslator
    {
        /// <summary>
        /// No alarm description text is named in this library, so the map is empty: action alarms
        /// show their own message and every other type the "unknown" text.
        /// </summary>
        private static IReadOnlyDictionary<AlarmType, LogValue> InitializeDescriptions(
            IEnumerable<ILogKeyTranslator> logKeyTranslator)
        {
            return new Dictionary<AlarmType, LogValue>();
        }
    }
}
