namespace CA.Core.Environments;

/// <summary>
/// Tells whether this is a debug build.
/// </summary>
public interface IBuildConfiguration
{
    bool IsDebug();
}
