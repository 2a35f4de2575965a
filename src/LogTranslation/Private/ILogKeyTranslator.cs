using WindowsClientApi.Common.LogHandling.Dtos;

namespace CA.Core.LogTranslation.Private
{
    /// <summary>
    /// Knows the display text of some logged key values, such as the title and state of an input.
    /// </summary>
    public interface ILogKeyTranslator
    {
        bool TryGetValue(LogKey key, string keyValue, out string result);
    }
}
