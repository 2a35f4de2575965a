/*
 * Contract for parsing manifest file text into package information.
 */
namespace CA.Core.Acap
{
    internal interface IManifestJsonFileParser
    {
        PackageConfFileInfo Parse(string fileContent);
    }
}
