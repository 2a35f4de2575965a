/*
 * Reports whether the build is a debug build by returning Build.IsDebug.
 */
namespace CA.Core.Environments.Private;

internal class BuildConfiguration : IBuildConfiguration
{
    public bool IsDebug() => Build.IsDebug;
}
