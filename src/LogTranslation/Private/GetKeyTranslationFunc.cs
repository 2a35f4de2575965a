using System.Collections.Generic;
using WindowsClientApi.Common.LogHandling.Dtos;

namespace CA.Core.LogTranslation.Private
{
    /// <summary>
    /// Turns the logged text of one key into the text shown for it; all the entry's key values are
    /// handed in too. Null means no translation is known, and the logged text is shown as it is.
    /// </summary>
    internal delegate string GetKeyTranslationFunc(IDictionary<LogKey, string> keys, string keyValue);
}
