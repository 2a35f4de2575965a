/*
 * Pulls application fields out of text holding KEY="value" entries, using one regex per key, and
 * packs them into a PackageConfAcapApplicationInfo. Parse runs each pattern over the whole text.
 * ExtractStringByPattern keeps the captured group of the first match only. It returns null for an
 * optional key that is absent and throws for a required one.
 */
using System.Text.RegularExpressions;

namespace CA.Core.Acap.Private
{
    internal class PackageConfFileParser : IPackageConfFileParser
    {
        /// <summary>
        /// Each capture starts right after the opening quote and stops at the first character
        /// outside its class, so APPNAME="my-app" yields "my". PACKAGENAME instead takes everything
        /// up to the closing quote.
        /// </summary>
        private const string AppNamePattern = "APPNAME=\"(?<name>\\w+)";
        private const string AppTypePattern = "APPTYPE=\"(?<name>\\w+)";
        private const string PkgNamePattern = "PACKAGENAME=\"(?<name>[^\"]*)";
        private const string AppIdPattern = "APPID=\"(?<name>\\w+)";
        private const string MajorVersionPattern = "APPMAJORVERSION=\"(?<name>\\w+)";
        private const string MinorVersionPattern = "APPMINORVERSION=\"(?<name>\\w+)";
        private const string MicroVersionPattern = "APPMICROVERSION=\"(?<name>\\w+)";
        /// <summary>
        /// Dots are allowed here, so HTTPCGIPATHS="param.cgi" yields "param.cgi".
        /// </summary>
        private const string HttpCgiPathsPattern = "HTTPCGIPATHS=\"(?<name>(\\w|[.])+)";

        public PackageConfAcapApplicationInfo Parse(string fileContent)
        {
            // Only the app name and package name are required; a missing one makes the whole parse
            // throw.
            return new PackageConfAcapApplicationInfo(
                ExtractStringByPattern(fileContent, AppNamePattern, false),
                ExtractStringByPattern(fileContent, AppTypePattern, true),
                ExtractStringByPattern(fileContent, PkgNamePattern, false),
                ExtractStringByPattern(fileContent, AppIdPattern, true),
                ExtractStringByPattern(fileContent, MajorVersionPattern, true),
                ExtractStringByPattern(fileContent, MinorVersionPattern, true),
                ExtractStringByPattern(fileContent, MicroVersionPattern, true),
                ExtractStringByPattern(fileContent, HttpCgiPathsPattern, true));
        }

        private static string ExtractStringByPattern(string fileContents, string pattern, bool isOptional)
        {
            var reg = new Regex(pattern);

            var matches = reg.Matches(fileContents);

            if (matches.Count > 0)
            {
                return matches[0].Groups["name"].ToString();
            }

            if (isOptional)
            {
                return null;
            }

            throw new AcapFileParseException("Name not found");
        }
    }
}
