/*
 * Declares one method that returns the installed .NET version as a string.
 */
namespace CA.Core.SystemReport
{
    public interface IDotNetVersion
    {
        string GetInstalledVersion();
    }
}
