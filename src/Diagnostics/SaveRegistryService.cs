namespace CA.Core.Diagnostics
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;
    using Telvonex.Core.Logging;
    using CA.Core.RegistryAccess;
    using Microsoft.Win32;

    /// <summary>
    /// Class responsible for saving registry settings to a temporary file.
    /// </summary>
    internal class SaveRegistryService : ISaveRegistryService
    {
        private const string RegExecutable = "reg.exe";
        private readonly IKnownRegistryPaths knownRegistryPaths;

        public SaveRegistryService(IKnownRegistryPaths knownRegistryPaths)
        {
            this.knownRegistryPaths = knownRegistryPaths;
        }

        /// <summary>
        /// Save the registry settings for the server
        /// </summary>
        /// <param name="excludedRegistryKeysFilter">List of patterns to exclude registry keys</param>
        /// <param name="tempFile">Returns the file name where the server settings were saved</param>
        /// <returns>true if operation succeeds; false otherwise</returns>
        public bool TrySaveTelvonexServerRegistry(string[] excludedRegistryKeysFilter, out string tempFile)
        {
            Log.Debug("SaveRegistryService : SaveTelvonexServerRegistry");

            // The paths are written in this order and appended to a single file. A missing or
            // unreadable key is skipped.
            List<string> registryPaths = new List<string>
            {
                    knownRegistryPaths.ClientBasePath,
                    knownRegistryPaths.ServerBasePath,
                    knownRegistryPaths.CloudServicePath,
                    knownRegistryPaths.UpdateServiceAgentPath,
            };

            try
            {
                // Creates an empty file, so any output appends after nothing. On failure the file
                // is left on disk and the caller gets null instead of its name.
                tempFile = Path.GetTempFileName();
                foreach (var registryPath in registryPaths)
                {
                    Log.Debug($"Saving registry path: {registryPath}");
                    using (var mainRegistryKey = GetRegistryKey(registryPath))
                    {
                        if (mainRegistryKey == null)
                        {
                            Log.Info($"Unable to get registry key from {registryPath}");
                            continue;
                        }

                        // RegistryKey.ToString gives the full name including the
                        // HKEY_LOCAL_MACHINE root, which reg.exe query expects.
                        SaveRegistry(mainRegistryKey.ToString(), tempFile, excludedRegistryKeysFilter);
                    }
                }

                return true;
            }
            catch (IOException)
            {
                tempFile = null;
                Log.Error($"Error creating a temporary file.");
                return false;
            }
            catch (SaveRegistryException e)
            {
                tempFile = null;
                Log.Error(e.Message);
                return false;
            }
        }

        /// <summary>
        /// Get registry key from <paramref name="registryPath"/>
        /// </summary>
        /// <param name="registryPath">registry path.</param>
        /// <returns>null if there is not enough permissions.</returns>
        private static RegistryKey GetRegistryKey(string registryPath)
        {
            try
            {
                // Returns null when the key does not exist. Only a SecurityException is turned
                // into null here.
                return Registry.LocalMachine.OpenSubKey(registryPath);
            }
            catch (System.Security.SecurityException)
            {
                return null;
            }
        }

        /// <summary>
        /// Save a registry on file
        /// </summary>
        /// <param name="key">registry key to save</param>
        /// <param name="file">destination file name</param>
        /// <param name="excludedRegistryKeysFilter">List of patterns to exclude registry keys</param>
        private static void SaveRegistry(string key, string file, string[] excludedRegistryKeysFilter)
        {
            string commandLineArguments = string.Format(
                CultureInfo.InvariantCulture,
                "query \"{0}\" /s",
                key);

            try
            {
                using (Process exportProcess = new Process())
                {
                    exportProcess.StartInfo.FileName = RegExecutable;
                    exportProcess.StartInfo.UseShellExecute = false;
                    exportProcess.StartInfo.RedirectStandardOutput = true;
                    exportProcess.StartInfo.RedirectStandardError = true;
                    exportProcess.StartInfo.CreateNoWindow = true;

                    exportProcess.StartInfo.Arguments = commandLineArguments;
                    exportProcess.Start();
                    // Standard output is read to the end before WaitForExit, so a full pipe cannot
                    // block the child. Standard error is redirected but never read, so a large
                    // error output could stall it.
                    string result = exportProcess.StandardOutput.ReadToEnd();
                    exportProcess.WaitForExit();

                    var filteredResult = ApplyFilter(excludedRegistryKeysFilter, result);

                    File.AppendAllText(file, filteredResult.ToString());
                }
            }
            catch (Win32Exception e)
            {
                Log.Error($"Could not start reg.exe query. {e}");
                throw new SaveRegistryException("Could not start reg.exe query. " + e.Message);
            }
            catch (IOException e)
            {
                Log.Error($"Could not read from reg.exe output. {e}");
                throw new SaveRegistryException("Could not read from reg.exe output. " + e.Message);
            }
            catch (Exception e) when (e.IsNotFatal())
            {
                Log.Error($"Could not save registry settings '{key}' on temp file {file} {e}");
                throw new SaveRegistryException("Could not save registry settings on temp file " + file + " " + e.Message);
            }

            // The file is cumulative, so this only fails if nothing has been written yet by any
            // path, including this one.
            if (new FileInfo(file).Length == 0)
            {
                Log.Error("Registry settings not saved.");
                throw new SaveRegistryException("Registry settings not saved.");
            }
        }

        /// <summary>
        /// Apply the filter to remove registry keys that should not be captured
        /// </summary>
        /// <param name="excludedRegistryKeysFilter">List of patterns to exclude registry keys</param>
        /// <param name="result">The result of the reg query command</param>
        /// <returns>The filtered list of registry keys</returns>
        private static StringBuilder ApplyFilter(string[] excludedRegistryKeysFilter, string result)
        {
            StringBuilder content = new StringBuilder();
            StringReader resultStringReader = new StringReader(result);
            while (resultStringReader.Peek() >= 0)
            {
                var row = resultStringReader.ReadLine();

                // Each pattern is a regular expression matched anywhere in the line. Dropping a
                // key's header line does not drop its value lines, and an empty filter array keeps
                // every line.
                if (row != null && !excludedRegistryKeysFilter.Any(pattern => Regex.IsMatch(row, pattern)))
                {
                    content.AppendLine(row);
                }
            }

            return content;
        }
    }
}
