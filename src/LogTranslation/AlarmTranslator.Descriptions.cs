using System.Collections.Generic;
using System.Linq;
using CA.Core.LogTranslation.Private;
using CA.Core.Properties;
using CA.Core.Streaming;
using WindowsClientApi.Common.LogHandling.Dtos;
using WindowsClientApi.Common.AlarmHandling;

namespace CA.Core.LogTranslation
{
    public partial class AlarmTranslator
    {
        /// <summary>
        /// An input change shows the input's title and state through the injected key translators;
        /// action alarms show their own message and every other type the "unknown" text.
        /// </summary>
        internal static IReadOnlyDictionary<AlarmType, LogValue> InitializeDescriptions(
            IEnumerable<ILogKeyTranslator> logKeyTranslator)
        {
            return new Dictionary<AlarmType, LogValue>
            {
                {
                    AlarmType.InputChanged,
                    new LogValue(Resources.InputChanged_Description, LogKey.InputChangedTitle, LogKey.InputChangedState)
                    {
                        KeyTranslations = StreamingAlarmTranslationsFactory.CreateKeyTranslationsDictionary(logKeyTranslator.ToList())
                    }
                }
            };
        }
    }
}
