/*
 * Contract pairing a LogKey with its value rendered as a string.
 */
using WindowsClientApi.Common.LogHandling.Dtos;

namespace CA.Core.LogTranslation
{
    public interface ILogKeyValue
    {
        LogKey Key { get; }
        string StringValue { get; }
    }
}
