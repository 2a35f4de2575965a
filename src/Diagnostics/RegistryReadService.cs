/*
 * Produces a plain-text dump of several fixed registry trees under the local-machine hive.
 * TryReadTelvonexCameraStationRegistry opens each base path through the registry wrapper.
 * ReadRegistrySubtree walks each tree depth-first into a flat list of (key name, values) pairs,
 * and GetRegistrySubtreeAsString with ToString formats that list as text blocks. The exclusion
 * filters match whole key or value names, ignoring case, and an excluded key is pruned together
 * with all its descendants. A single unreadable value or subkey is logged and skipped, so it does
 * not fail the whole read.
 */
using System;
using System.Linq;
using System.Text;

using CA.Core.RegistryAccess;

using Telvonex.Core.Logging;
using System.Collections.Generic;
using Microsoft.Win32;

namespace CA.Core.Diagnostics
{
    internal class RegistryReadService : IRegistryReadService
    {
        private readonly IKnownRegistryPaths knownRegistryPaths;
        private readonly IRegistryWrapper registryWrapper;

        public RegistryReadService(
            IKnownRegistryPaths knownRegistryPaths,
            IRegistryWrapper registryWrapper)
        {
            this.knownRegistryPaths = knownRegistryPaths;
            this.registryWrapper = registryWrapper;
        }

        public bool TryReadTelvonexCameraStationRegistry(string[] excludedRegistryKeyFilters, string[] excludedRegistryValueNameFilters, out string registryContent)
        {
            // The paths are read in this order, and their text blocks appear in the output in the
            // same order.
            var registryPaths = new List<string>
            {
                knownRegistryPaths.ClientBasePath,
                knownRegistryPaths.ServerBasePath,
                knownRegistryPaths.CloudServicePath,
                knownRegistryPaths.UpdateServiceAgentPath
            };

            try
            {
                var stringBuilder = new StringBuilder();
                foreach (var registryPath in registryPaths)
                {
                    Log.Debug($"Reading registry path: {registryPath}");
                    // GetRegistryKey returns null on a security or access failure, and that path
                    // is then skipped with a warning. So the method can still return true when
                    // some, or all, paths contributed nothing.
                    using var key = GetRegistryKey(registryPath);
                    if (key == null)
                    {
                        Log.Warn($"Unable to get registry key from {registryPath}");
                        continue;
                    }

                    stringBuilder.AppendLine(GetRegistrySubtreeAsString(
                        key,
                        excludedRegistryKeyFilters,
                        excludedRegistryValueNameFilters));
                }

                // Only a non-fatal exception escaping the loop leads to the false result with null
                // content. Skipped paths do not.
                registryContent = stringBuilder.ToString();
                return true;
            }
            catch (Exception exception) when (exception.IsNotFatal())
            {
                registryContent = null;
                Log.Error($"Error reading from the registry. {exception}");
                return false;
            }
        }

        private IRegistryKeyWrapper GetRegistryKey(string registryPath)
        {
            try
            {
                // Only SecurityException and UnauthorizedAccessException become a null result
                // here. Any other exception reaches the caller's catch and fails the entire read.
                return registryWrapper.OpenRegistryKey(RegistryHive.LocalMachine, RegistryView.Default, registryPath, false);
            }
            catch (Exception exception) when (exception is System.Security.SecurityException || exception is UnauthorizedAccessException)
            {
                Log.Debug($"Failed to read the registry path {registryPath}. {exception}");
                return null;
            }
        }

        private string GetRegistrySubtreeAsString(
            IRegistryKeyWrapper key,
            string[] excludedRegistryKeyFilters,
            string[] excludedRegistryValueNameFilters)
        {
            // Keys left with no values after filtering produce no block, but their subkeys still
            // appear because the list is flat. Each block is the key name, a newline, the value
            // lines and a trailing newline. Joining with another newline therefore leaves one
            // blank line between blocks, e.g. "K1\n    a    DWord    1\n\nK2\n...".
            return string.Join(
                Environment.NewLine,
                ReadRegistrySubtree(
                    key,
                    nameOfKey => !excludedRegistryKeyFilters.Contains(nameOfKey, StringComparer.InvariantCultureIgnoreCase),
                    nameOfValue => !excludedRegistryValueNameFilters.Contains(nameOfValue, StringComparer.InvariantCultureIgnoreCase))
                    .Where(keyAndNameKindValues => keyAndNameKindValues.Item2.Any())
                    .Select(keyAndNameKindValues => (keyAndNameKindValues.Item1, ToString(keyAndNameKindValues.Item2)))
                    .Select(keyAndValueLines => keyAndValueLines.Item1 + Environment.NewLine + keyAndValueLines.Item2 + Environment.NewLine));
        }

        /// <summary>
        /// The key's own entry comes first, followed by the subtrees of its subkeys sorted by name.
        /// The subkey filter sees only the bare subkey name, not the full path. A value is dropped
        /// when GetValue fails or returns null. A failed GetValueKind keeps the value but with the
        /// default RegistryValueKind.
        /// </summary>
        private List<(string, List<(string, RegistryValueKind, object)>)> ReadRegistrySubtree(IRegistryKeyWrapper key, Predicate<string> subKeyVisitPredicate, Predicate<string> nameVisitPredicate)
        {
            return Enumerable.Empty<(string, List<(string, RegistryValueKind, object)>)>()
                .Append((
                    key.Name,
                    key.GetValueNames()
                        .Where(nameOfValue => nameVisitPredicate(nameOfValue))
                        .Select(nameOfValue => (
                            nameOfValue,
                            TryFunction(() => key.GetValueKind(nameOfValue)),
                            TryFunction(() => key.GetValue(nameOfValue))))
                        .Where(nameKindValue => nameKindValue.Item3 != null)
                        .ToList()))
                .Concat(
                    key.GetSubKeys()
                        .OrderBy(nameOfKey => nameOfKey)
                        .Where(nameOfKey => subKeyVisitPredicate(nameOfKey))
                        .SelectMany(
                            nameOfKey => TryFunction(
                                function: delegate
                                {
                                    using IRegistryKeyWrapper subKey = key.OpenSubKey(nameOfKey);
                                    // ToList inside the recursion materialises the whole subtree
                                    // before the using block disposes subKey. If opening or
                                    // reading the subkey throws, TryFunction yields null, which
                                    // becomes an empty list, and only that branch is lost.
                                    return ReadRegistrySubtree(subKey, subKeyVisitPredicate, nameVisitPredicate);
                                }) ?? new List<(string, List<(string, RegistryValueKind, object)>)>())
                        .ToList())
                .ToList();
        }

        /// <summary>
        /// Logs at Info level and returns default(T), which is null for the reference types used
        /// here, and callers treat that as "skip". Exceptions for which IsNotFatal is false still
        /// propagate.
        /// </summary>
        private static T TryFunction<T>(Func<T> function)
        {
            try
            {
                return function();
            }
            catch (Exception exception) when (exception.IsNotFatal())
            {
                Log.Info($"A function failed in {nameof(RegistryReadService)}. {exception}");
                return default;
            }
        }

        internal static string Name(string name)
        {
            // A null or empty value name denotes the key's unnamed default value, printed as
            // "(default)".
            return string.IsNullOrEmpty(name) ? "(default)" : name;
        }

        internal static string Value(object value)
        {
            // Multi-string values are joined with ", ". Other values use their ToString, so a byte
            // array prints as "System.Byte[]".
            return value is string[] strings ? string.Join(", ", strings) : $"{value}";
        }

        internal static string ToString(List<(string, RegistryValueKind, object)> nameKindValues)
        {
            // Lines are sorted by value name and indented four spaces, e.g. an unnamed String
            // value "x" becomes "    (default)    String    x".
            return string.Join(Environment.NewLine, nameKindValues
                .OrderBy(nameKindValue => nameKindValue.Item1)
                .Select(nameKindValue => $"    {Name(nameKindValue.Item1)}    {nameKindValue.Item2}    {Value(nameKindValue.Item3)}"));
        }
    }
}
