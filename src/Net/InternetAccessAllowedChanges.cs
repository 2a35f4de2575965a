/*
 * Immutable payload carrying whether internet access is now enabled.
 */
namespace CA.Core.Net;

public class InternetAccessAllowedChanges
{
    public InternetAccessAllowedChanges(bool isEnabled)
    {
        IsEnabled = isEnabled;
    }
    public bool IsEnabled { get; }
}
