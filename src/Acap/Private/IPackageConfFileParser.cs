/*
 * Turns package configuration text into a PackageConfAcapApplicationInfo.
 */
namespace CA.Core.Acap.Private
{
    internal interface IPackageConfFileParser
    {
        PackageConfAcapApplicationInfo Parse(string fileContent);
    }
}
