/*
 * Looks up file version information for the entry assembly, for the current process's main module
 * or for any path, and returns it as IFileVersionInfo. The entry assembly and main module lookups
 * each run once per instance through Lazy fields. Their result is cached even when it is null, so
 * a failed lookup is not retried and every later Get call throws again. Lookups by path run anew
 * on each call.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using Telvonex.Core.Logging;

namespace CA.Core.IO
{
    public class FileVersionUtilities : IFileVersionUtilities
    {
        /// <summary>
        /// The factory runs on the first Value access, and its result is kept for the lifetime of
        /// this instance.
        /// </summary>
        private readonly Lazy<IFileVersionInfo> entryAssemblyFileVersionInfoOrNull =
            new Lazy<IFileVersionInfo>(TryGetFileVersionInfoForEntryAssembly);

        private readonly Lazy<IFileVersionInfo> currentProcessMainModuleFileVersionInfoOrNull =
            new Lazy<IFileVersionInfo>(TryGetFileVersionInfoForCurrentProcessMainModule);

        public IFileVersionInfo GetInfoForEntryAssembly()
        {
            return entryAssemblyFileVersionInfoOrNull.Value
                   ?? throw new InvalidOperationException("Could not get the file version of the entry assembly");
        }

        public IFileVersionInfo GetInfoForCurrentProcessMainModule()
        {
            return currentProcessMainModuleFileVersionInfoOrNull.Value
                   ?? throw new InvalidOperationException("Could not get the file version of the current process' main module.");
        }

        /// <summary>
        /// Assigns the out parameter and tests it in one expression, so on failure fileVersionInfo
        /// is null and false is returned.
        /// </summary>
        public bool TryGetInfoForFile(string path, out IFileVersionInfo fileVersionInfo)
        {
            return (fileVersionInfo = TryGetFileVersionInfoForPath(path)) != null;
        }

        private static IFileVersionInfo TryGetFileVersionInfoForEntryAssembly()
        {
            // The null-conditional operator treats a missing entry assembly and a null location
            // the same way.
            if (Assembly.GetEntryAssembly()?.Location == null)
            {
                Log.Error("Failed to retrieve the location of the entry assembly.");
                return null;
            }

            return TryGetFileVersionInfoForPath(Assembly.GetEntryAssembly().Location);
        }

        private static IFileVersionInfo TryGetFileVersionInfoForCurrentProcessMainModule()
        {
            ProcessModule module = Process.GetCurrentProcess().MainModule;

            if (module?.FileName == null)
            {
                Log.Error("Failed to retrieve the location of the current process' main module.");
                return null;
            }

            return TryGetFileVersionInfoForPath(module.FileName);
        }

        private static IFileVersionInfo TryGetFileVersionInfoForPath(string pathToFile)
        {
            try
            {
                // Only FileNotFoundException is turned into null. Other exceptions from
                // GetVersionInfo propagate to the caller, including through the Lazy fields.
                return new FileVersionInfoWrapper(FileVersionInfo.GetVersionInfo(pathToFile));
            }
            catch (System.IO.FileNotFoundException exp)
            {
                Log.Error($"Failed retrieving file version info for '{pathToFile}'. {exp}");
                return null;
            }
        }
    }


}
