using System;
using System.Collections.Generic;
using System.Linq;
using CA.Core.Properties;
using WindowsClientApi.Common.LogHandling.Dtos;

namespace CA.Core.LogTranslation.Private
{
    /// <summary>
    /// The text of one log or alarm type: a translation whose {0}, {1}, ... are filled with the
    /// entry's values of the given keys in order, or a function that builds the whole text.
    /// </summary>
    internal sealed class LogValue
    {
        private const string DefaultValue = "-";

        private readonly LogKey[] keys;
        private readonly Func<IDictionary<LogKey, string>, object, string> translate;

        public LogValue(string translation, params LogKey[] keys)
        {
            Translation = translation;
            this.keys = keys;
        }

        public LogValue(Func<IDictionary<LogKey, string>, object, string> translate)
        {
            this.translate = translate;
        }

        /// <summary>
        /// The template; null for a value built from a function.
        /// </summary>
        public string Translation { get; }

        /// <summary>
        /// Keys whose logged text is shown through a translation instead of as it is.
        /// </summary>
        public Dictionary<LogKey, GetKeyTranslationFunc> KeyTranslations { get; set; }

        public string ToDescription(IDictionary<LogKey, string> keyValues)
        {
            return Describe(keyValues, null);
        }

        /// <summary>
        /// The trigger state is handed to a function-built value; a template does not use it.
        /// </summary>
        public string ToDescription(IDictionary<LogKey, string> keyValues, bool isTriggerOn)
        {
            return Describe(keyValues, isTriggerOn);
        }

        private string Describe(IDictionary<LogKey, string> keyValues, object parameter)
        {
            if (translate != null)
            {
                return translate(keyValues, parameter);
            }

            // A template without keys is shown unchanged.
            if (keys.Length == 0)
            {
                return Translation;
            }

            return Translation.FormatUI(keys.Select(key => (object)GetValue(keyValues, key)).ToArray());
        }

        private string GetValue(IDictionary<LogKey, string> keyValues, LogKey key)
        {
            if (!keyValues.TryGetValue(key, out string value) || value == null)
            {
                return DefaultValue;
            }

            if (KeyTranslations != null && KeyTranslations.TryGetValue(key, out GetKeyTranslationFunc translation))
            {
                return translation(keyValues, value) ?? value;
            }

            return value;
        }
    }
}
