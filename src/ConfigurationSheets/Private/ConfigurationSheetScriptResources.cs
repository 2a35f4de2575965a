/*
 * Exposes the configuration sheet's bundled scripts and stylesheet as text read from resources
 * embedded in the executing assembly. Each property reads its resource again on every access. The
 * manifest name is built from a fixed prefix, so Main reads "CA.Core.Resources.Main.js".
 */
using System.IO;
using System.Reflection;

namespace CA.Core.ConfigurationSheets.Private
{
    internal static class ConfigurationSheetScriptResources
    {
        private const string RootResourcePath = "CA.Core.Resources.";

        public static string Filter => ReadEmbeddedResourceAsText("Filter.js");
        public static string Main => ReadEmbeddedResourceAsText("Main.js");
        public static string ColorRows => ReadEmbeddedResourceAsText("ColorRows.js");
        public static string JQueryTableSorterMin => ReadEmbeddedResourceAsText("jquery.tablesorter.modified.min.js");
        public static string Tabs => ReadEmbeddedResourceAsText("Tabs.js");
        public static string ServerConfigurationStyles => ReadEmbeddedResourceAsText("ServerConfigurationStyles.css");
        public static string JQuery311Min => ReadEmbeddedResourceAsText("jQuery_3_1_1_min.js");

        /// <summary>
        /// When no resource matches the name, the result is empty text rather than an exception.
        /// </summary>
        private static string ReadEmbeddedResourceAsText(string resourcePath)
        {
            var content = string.Empty;

            using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(RootResourcePath + resourcePath))
            {
                if (stream != null)
                {
                    using (var reader = new StreamReader(stream))
                    {
                        content = reader.ReadToEnd();
                    }
                }
            }

            return content;
        }
    }
}
