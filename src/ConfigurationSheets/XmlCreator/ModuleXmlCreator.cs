using System.Diagnostics;
using Telvonex.Core.Contracts;
using CA.Core.ConfigurationSheets;
using Telvonex.Core.Logging;

namespace CA.Core.ConfigurationSheets.XmlCreator
{
    /// <summary>
    /// ModuleXmlCreator
    /// </summary>
    public static class ModuleXmlCreator
    {
        /// <summary>
        /// Generate part of configuration sheet XML with module information.
        /// </summary>
        /// <param name="document">Configuration sheet document object to modify.</param>
        public static void Generate(ConfigurationSheet document)
        {
            Parameter
                .RequiresNotNull(document)
                .OrThrow();
            Log.Info("Adding module information to configuration sheet XML");

            var modulesSection = document.AddSection(Sections.Modules);
            // Lists every module loaded into the current process at the moment of the call, one
            // setting per module keyed by its full file path.
            foreach (ProcessModule module in Process.GetCurrentProcess().Modules)
            {
                // Modules without version info are reported as "N/A" rather than left empty.
                modulesSection.AddSetting(module.FileName, module.FileVersionInfo.FileVersion ?? ConfigurationSheetUtilities.NotApplicableValue);
            }
        }
    }
}
