namespace CA.Core.Tests.Host
{
    using System.Collections.Generic;

    using CA.Core.LogTranslation.Private;

    using WindowsClientApi.Common.LogHandling.Dtos;

    /// <summary>The host program's names of an input and its states, shown in the alarm log.</summary>
    public class InputKeyTranslator : ILogKeyTranslator
    {
        private static readonly Dictionary<(LogKey, string), string> Names = new Dictionary<(LogKey, string), string>
        {
            { (LogKey.InputChangedTitle, "1"), "Door" },
            { (LogKey.InputChangedState, "1"), "Open" },
        };

        public bool TryGetValue(LogKey key, string keyValue, out string result) => Names.TryGetValue((key, keyValue), out result);
    }
}
