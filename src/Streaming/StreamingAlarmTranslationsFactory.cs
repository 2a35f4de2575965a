/*
 * Builds a map from the two input-changed log keys to functions that translate a raw key value.
 * Each function asks the supplied key translators in turn for that value. The first translator
 * that succeeds supplies the result.
 */
using System.Collections.Generic;
using CA.Core.LogTranslation;
using CA.Core.LogTranslation.Private;
using JetBrains.Annotations;
using WindowsClientApi.Common.LogHandling.Dtos;


namespace CA.Core.Streaming
{
    internal static class StreamingAlarmTranslationsFactory
    {
        /// <summary>
        /// The lambdas capture the collection itself and walk it on every call, not a snapshot
        /// taken here.
        /// </summary>
        public static Dictionary<LogKey, GetKeyTranslationFunc> CreateKeyTranslationsDictionary([NotNull] IReadOnlyCollection<ILogKeyTranslator> logKeyTranslator)
        {
            return new Dictionary<LogKey, GetKeyTranslationFunc>
            {
                {
                    LogKey.InputChangedTitle, (keys, keyValue) =>
                    {
                        // Collection order decides which translator wins when several know the
                        // value.
                        foreach (var translator in logKeyTranslator)
                        {
                            if (translator.TryGetValue(LogKey.InputChangedTitle, keyValue, out var result))
                            {
                                return result;
                            }
                        }
                        // No translator knew the value; callers of the returned function must
                        // handle null.
                        return null;
                    }
                },
                {
                    LogKey.InputChangedState, (keys, keyValue) =>
                    {
                        // Same lookup as above, for the input state key.
                        foreach (var translator in logKeyTranslator)
                        {
                            if (translator.TryGetValue(LogKey.InputChangedState, keyValue, out var result))
                            {
                                return result;
                            }
                        }
                        return null;
                    }
                }
            };
        }
    }
}
