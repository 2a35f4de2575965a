using System;
using System.Collections.Generic;
using System.Linq;
using Telvonex.Core.Contracts;
using Telvonex.Core.Logging;
using CA.Core.Text.FormattingTools;
using Microsoft.Win32;

namespace CA.Core.RegistryAccess
{
    /// <summary>
    /// Reads and writes values addressed relative to registryRootPath, in a fixed hive and view.
    /// Each call opens and disposes its own key, so no key is held between calls.
    /// </summary>
    public class RegistryAccessor : IRegistryAccessor
    {
        private readonly IRegistryWrapper registryWrapper;
        private readonly IRegistryValueAddressParser addressParser;
        private readonly RegistryHive registryHive;
        private readonly RegistryView registryView;
        private readonly string registryRootPath;

        public RegistryAccessor(RegistryHive registryHive, RegistryView registryView, string registryRootPath)
            : this(new Private.RegistryWrapper(), new Private.RegistryValueAddressParser(), registryHive, registryView, registryRootPath)
        {
        }

        public RegistryAccessor(
            IRegistryWrapper registryWrapper, 
            IRegistryValueAddressParser addressParser, 
            RegistryHive registryHive, 
            RegistryView registryView, 
            string registryRootPath)
        {
            this.registryWrapper = registryWrapper;
            this.addressParser = addressParser;
            this.registryHive = registryHive;
            this.registryView = registryView;
            this.registryRootPath = registryRootPath;
        }

        public RegistryHive Hive
        {
            get { return registryHive; }
        }

        public string RootPath
        {
            get { return registryRootPath; }
        }

        /// <summary>
        /// Gets a string registry value.
        /// </summary>
        /// <param name="valueAddress">The address of the value.</param>
        /// <returns>A <see cref="string"/> value of the specified address if it exists and is of the expected type; otherwise null.</returns>
        /// <exception cref="InvalidRegistryValueException">Thrown if the registry value exists but is not of the expected type.</exception>
        public string GetString(string valueAddress)
        {
            var value = GetValue(valueAddress);
            string result = null;

            if (value != null)
            {
                if (value.GetType() != typeof(string))
                {
                    throw new InvalidRegistryValueException(
                        StringFormat.InvariantCulture(
                            "The value of {0} (type: {1}) is not of the expected type (string)",
                            valueAddress, value.GetType()));
                }

                result = (string)value;
            }

            return result;
        }

        /// <summary>
        /// Gets a string registry value with a fallback if the registry returns null or the value can't be parsed correctly.
        /// </summary>
        /// <param name="valueAddress">The address of the value.</param>
        /// <param name="defaultValue">The fallback value if reading the registry value gives null or if the value can't be parsed correctly.</param>
        /// <returns>A <see cref="string"/> value of the specified address if it exists and is of the correct type; otherwise the specified default value.</returns>
        public string GetString(string valueAddress, string defaultValue)
        {
            try
            {
                return GetString(valueAddress) ?? defaultValue;
            }
            catch (InvalidRegistryValueException)
            {
                // Reads the raw value again only for the log message. That second read can itself
                // throw RegistryAccessException.
                Log.Warn("Unable to parse {0}\\{1} value '{2}' as a string. Using default: {3}", registryRootPath, valueAddress, GetValue(valueAddress), defaultValue);
                return defaultValue;
            }
        }

        /// <summary>
        /// Gets an integer registry value at the specified address.
        /// </summary>
        /// <param name="valueAddress">The address of the value.</param>
        /// <returns>An <see cref="System.Nullable{Int32}"/> value at the specified address if it exists and is of the expected type; otherwise null.</returns>
        /// <exception cref="InvalidRegistryValueException">Thrown if the registry value exists but is not of the expected type.</exception>
        public int? GetInteger(string valueAddress)
        {
            int? result = null;
            var value = GetValue(valueAddress);
            if (value != null)
            {
                if (value.GetType() != typeof(int))
                {
                    throw new InvalidRegistryValueException(
                        StringFormat.InvariantCulture(
                            "The value of {0} (type: {1}) is not of the expected type (int)",
                            valueAddress, value.GetType()));
                }

                result = (int)value;
            }
            return result;
        }

        /// <summary>
        /// Gets an integer registry value with a fallback if the registry returns null or the value can't be parsed correctly.
        /// </summary>
        /// <param name="valueAddress">The address of the value.</param>
        /// <param name="defaultValue">The fallback value if reading the registry value gives null or if the value can't be parsed correctly.</param>
        /// <returns>An <see cref="int"/> value of the specified address if it exists and is of the correct type; otherwise the specified default value.</returns>
        public int GetInteger(string valueAddress, int defaultValue)
        {
            try
            {
                // A missing value yields defaultValue. A wrongly typed value is caught below and
                // also yields defaultValue.
                return GetInteger(valueAddress).GetValueOrDefault(defaultValue);
            }
            catch (InvalidRegistryValueException)
            {
                Log.Warn("Unable to parse {0}\\{1} value '{2}' as a integer. Using default: {3}", registryRootPath, valueAddress, GetValue(valueAddress), defaultValue);
                return defaultValue;
            }
        }


        /// <summary>
        /// Gets a boolean registry value.
        /// </summary>
        /// <param name="valueAddress">The address of the value.</param>
        /// <returns>An <see cref="System.Nullable{Boolean}" /> value of the specified address if it exists and is of the expected type; otherwise null.</returns>
        /// <exception cref="InvalidRegistryValueException">Thrown if the registry key value exists but is not of the expected type.</exception>
        public bool? GetBoolean(string valueAddress)
        {
            int? intValue = GetInteger(valueAddress);
            bool? result = null;
            if (intValue.HasValue)
            {
                if (intValue.Value == 0)
                {
                    result = false;
                }
                else if (intValue.Value == 1)
                {
                    result = true;
                }
                else
                {
                    throw new InvalidRegistryValueException(
                        StringFormat.InvariantCulture(
                            "The value of {0} is {1}. A boolean value only supports 0 or 1",
                            valueAddress, intValue.Value));
                }
            }
            return result;
        }

        /// <summary>
        /// Gets a boolean registry value with a fallback if the registry returns null or the value can't be parsed correctly.
        /// </summary>
        /// <param name="valueAddress">The address of the value.</param>
        /// <param name="defaultValue">The fallback value if reading the registry value gives null or if the value can't be parsed correctly.</param>
        /// <returns>A <see cref="bool"/> value of the specified address if it exists and is of the correct type; otherwise the specified default value.</returns>
        public bool GetBoolean(string valueAddress, bool defaultValue)
        {
            try
            {
                return GetBoolean(valueAddress).GetValueOrDefault(defaultValue);
            }
            catch (InvalidRegistryValueException)
            {
                Log.Warn("Unable to parse {0}\\{1} value '{2}' as a boolean. Using default: {3}", registryRootPath, valueAddress, GetValue(valueAddress), defaultValue);
                return defaultValue;
            }
        }

        /// <summary>
        /// Sets the specified address to the specified value.
        /// </summary>
        /// <param name="valueAddress">
        /// The address of the registry value.
        /// Note: If the value name given does not exist, it will be created; that is, 
        /// <see cref="Set(string, string)"/> acts as an append operation. If you want to edit an existing 
        /// value, the value name must exist. Use the <see cref="SubKeyExists"/> method to test 
        /// if the registry value name exists. You can also test if the object returned by 
        /// <see cref="GetInteger(string)"/> method or the <see cref="GetBoolean(string)"/> method 
        /// is equal to null or if the length of the returned string is zero.
        /// </param>
        /// <param name="value">The value to be stored in the registry at the specified address.</param>
        public void Set(string valueAddress, string value)
        {
            if (string.IsNullOrEmpty(valueAddress))
            {
                throw new ArgumentNullException("valueAddress");
            }
            Parameter.RequiresNotNull(value);

            Set(valueAddress, value, RegistryValueKind.String);
        }

        /// <summary>
        /// Set the specified address to the specified value so that no 
        /// other unprivileged user may read the value.
        /// </summary>
        /// <param name="valueAddress">The address of the registry value.</param>
        /// <param name="value">The value to be stored in the registry at the specified address.</param>
        /// <exception cref="RegistryAccessException">Thrown in case of a problem accssing the registry.</exception>
        public void SetProtected(string valueAddress, string value)
        {
            // Rejects whitespace-only addresses, unlike the other setters, which check only for
            // null or empty.
            if (string.IsNullOrWhiteSpace(valueAddress))
            {
                throw new ArgumentNullException("valueAddress");
            }
            Parameter.RequiresNotNull(value);

            Set(valueAddress, value, RegistryValueKind.String, isProtectedKey: true);
        }

        /// <summary>
        /// Sets the specified address to the specified value.
        /// </summary>
        /// <param name="valueAddress">
        /// The address of the registry value.
        /// Note: If the value name given does not exist, it will be created; that is, 
        /// <see cref="Set(string, int)"/> acts as an append operation. If you want to edit an existing 
        /// value, the value name must exist. Use the <see cref="SubKeyExists"/> method to test 
        /// if the registry value name exists. You can also test if the object returned by 
        /// <see cref="GetInteger(string)"/> method or the <see cref="GetBoolean(string)"/> method 
        /// is equal to null or if the length of the returned string is zero.
        /// </param>
        /// <param name="value">The value to be stored in the registry at the specified address.</param>
        public void Set(string valueAddress, int value)
        {
            if (string.IsNullOrEmpty(valueAddress))
            {
                throw new ArgumentNullException("valueAddress");
            }

            Set(valueAddress, value, RegistryValueKind.DWord);
        }

        /// <summary>
        /// Sets the specified address to the specified value.
        /// </summary>
        /// <param name="valueAddress">
        /// The address of the registry value.
        /// Note: If the value name given does not exist, it will be created; that is, 
        /// <see cref="Set(string, bool)"/> acts as an append operation. If you want to edit an existing 
        /// value, the value name must exist. Use the <see cref="SubKeyExists"/> method to test if
        /// the registry value name exists. You can also test if the object returned by
        /// <see cref="GetInteger(string)"/> method or the <see cref="GetBoolean(string)"/> method
        /// is equal to null or if the length of the returned string is zero.
        /// </param>
        /// <param name="value">The value to be stored in the registry at the specified address.</param>
        public void Set(string valueAddress, bool value)
        {
            if (string.IsNullOrEmpty(valueAddress))
            {
                throw new ArgumentNullException("valueAddress");
            }

            int intValue = (value ? 1 : 0);
            Set(valueAddress, intValue, RegistryValueKind.DWord);
        }

        /// <summary>
        /// Gets all sub values of the registry folder using a recursive search.
        /// </summary>
        /// <returns>A dictionary containing all of the sub values.</returns>
        public IDictionary<string, object> GetAllSubValues()
        {
            var result = new Dictionary<string, object>();
            RecursiveBuildValueTree(string.Empty, result);
            return result;
        }

        /// <summary>
        /// Sets all values in the specified dictionary into the registry if they exist.
        /// </summary>
        /// <param name="values">The values to set.</param>
        public void Set(IDictionary<string, object> values)
        {
            foreach (var value in values)
            {
                // RegistryValueKind.Unknown lets the registry infer the stored kind from the
                // runtime type of the object.
                Set(value.Key, value.Value, RegistryValueKind.Unknown);
            }
        }

        /// <summary>
        /// Determines whether a sub key of the base key path exists. If empty string is specified, 
        /// the check is made on the base key (GetRootPath).
        /// </summary>
        /// <param name="subKeyPath">The sub key path to check; or string.Empty to check the base key.</param>
        /// <returns>True if the key exists in the registry.</returns>
        /// <remarks>
        /// If the sub key check is implemented using the underlying <see cref="IRegistryWrapper.OpenRegistryKey(RegistryHive,RegistryView,string,bool)"/>. 
        /// Make sure to call <see cref="IRegistryKeyWrapper.Dispose"/> on the returned object to not leak resources.
        /// </remarks>
        public bool SubKeyExists(string subKeyPath)
        {
            // An empty subKeyPath checks the root key itself. Otherwise the separator is inserted,
            // for example root + "\Sub".
            if (!string.IsNullOrEmpty(subKeyPath))
            {
                subKeyPath = @"\" + subKeyPath;
            }
            string fullPath = registryRootPath + subKeyPath;
            IRegistryKeyWrapper key = registryWrapper.OpenRegistryKey(registryHive, registryView, fullPath, writable: false);
            if (key == null)
            {
                return false;
            }

            key.Dispose();
            return true;
        }

        /// <summary>
        /// Changes the name of a subkey to the specified new name.
        /// </summary>
        /// <param name="subKeyName">The name of the Subkey to rename.</param>
        /// <param name="newSubKeyName">The new Name of the SubKey.</param>
        public void RenameSubKey(string subKeyName, string newSubKeyName)
        {
            // There is no native rename, so the subtree is copied first and the old subtree is
            // deleted only after the copy succeeds. If the copy fails, the original is left
            // intact.
            CopyKey(subKeyName, newSubKeyName);
            using (IRegistryKeyWrapper key = registryWrapper.OpenRegistryKey(registryHive, registryView, registryRootPath, writable: true))
            {
                key.DeleteSubKeyTree(subKeyName, false);
            }
        }

        /// <summary>
        /// Deletes the root key managed by this registry accessor.
        /// </summary>        
        public void DeleteRootKey()
        {
            // A path with no backslash is a top-level key directly under the hive, and it is never
            // deleted.
            if (!registryRootPath.Contains('\\', StringComparison.Ordinal))
            {
                throw new ArgumentException("Cannot delete a root folder.");
            }

            // Parsing the root path as an address splits it into a parent path and a last segment,
            // so the last segment can be deleted as a subtree of its parent.
            RegistryValueAddress address = addressParser.Parse(string.Empty, registryRootPath);
            using (IRegistryKeyWrapper key = registryWrapper.OpenRegistryKey(registryHive, registryView, address.ValuePath, writable: true))
            {
                key?.DeleteSubKeyTree(address.ValueName, false);
            }
        }

        /// <summary>
        /// Deletes the root key managed by this registry accessor, but preserves any registry values
        /// and subfolders identified by the specified relative value addresses.
        /// </summary>
        /// <param name="valueAddressesToKeep">A collection of relative value addresses to keep.</param>
        public void DeleteRootKeyExcept(IReadOnlyCollection<string> valueAddressesToKeep)
        {
            // With nothing to keep, this is a plain delete of the root key.
            if (valueAddressesToKeep == null || valueAddressesToKeep.Count == 0)
            {
                DeleteRootKey();
                return;
            }

            // The root key itself is removed only if nothing inside it was kept.
            if (DeleteContentsExcept(registryRootPath, string.Empty, valueAddressesToKeep))
            {
                DeleteRootKey();
            }
        }

        /// <summary>
        /// Deletes a registry value at the specified address.
        /// </summary>
        /// <param name="valueAddress">The registry value address.</param>        
        public void DeleteValue(string valueAddress)
        {
            RegistryValueAddress address = ParseValueAddress(valueAddress);

            try
            {
                using (IRegistryKeyWrapper key = registryWrapper.OpenRegistryKey(registryHive, registryView, address.ValuePath, writable: true))
                {
                    if (key == null)
                    {
                        return;
                    }

                    // A missing value is ignored, so deleting the same value twice is harmless.
                    key.DeleteValue(address.ValueName, throwOnMissingValue: false);
                }
            }
            catch (UnauthorizedAccessException e)
            {
                string message = StringFormat.InvariantCulture("Access denied for: {0}  \\  {1}", registryRootPath, valueAddress);
                Log.Error(message);
                throw new RegistryAccessException(message, e);
            }
            catch (System.Security.SecurityException e)
            {
                string message = StringFormat.InvariantCulture("Permission denied to get the value {0}  \\  {1}", registryRootPath, valueAddress);
                Log.Error(message);
                throw new RegistryAccessException(message, e);
            }
        }

        /// <summary>
        /// Gets whether the registry for this accessor is empty.
        /// </summary>
        /// <returns>True if there are no registry key values or subkeys in the registry.</returns>
        public bool IsEmpty()
        {
            using (IRegistryKeyWrapper key = registryWrapper.OpenRegistryKey(registryHive, registryView, registryRootPath, writable: false))
            {
                if (key == null)
                {
                    // A missing root key counts as not empty. Callers must not treat false as
                    // proof that the key exists.
                    return false;
                }

                bool hasSubKeys = key.GetSubKeys().Any();
                bool hasValues = key.GetValueNames().Any();
                return !hasSubKeys && !hasValues;
            }
        }

        /// <summary>
        /// Gets a multi-string registry key.
        /// </summary>
        /// <param name="valueAddress">The address of the value.</param>
        /// <returns>A <see cref="IReadOnlyCollection{T}"/> value of the key if it exists and is of the expected type.</returns>
        /// <exception cref="InvalidRegistryValueException">Thrown if the registry key value exists but is not of the expected type.</exception>
        public IReadOnlyCollection<string> GetMultiString(string valueAddress)
        {
            var value = GetValue(valueAddress);
            
            string[] result = null;
            if (value != null)
            {
                if (value.GetType() != typeof(string[]))
                {
                    throw new InvalidRegistryValueException(
                        StringFormat.InvariantCulture(
                            "The value of {0} (type: {1}) is not of the expected type (string[])",
                            valueAddress, value.GetType()));
                }

                result = (string[])value;
            }

            // The stored string array is returned as the read-only collection, with no copy made.
            return result;
        }

        /// <summary>
        /// Gets a multi string registry value with a fallback if the registry returns null or the value can't be parsed correctly.
        /// </summary>
        /// <param name="valueAddress">The address of the value.</param>
        /// <param name="defaultValue">The fallback value if reading the registry value gives null or if the value can't be parsed correctly.</param>
        /// <returns>A <see cref="IReadOnlyCollection{T}"/> value of the specified address if it exists and is of the expected type; otherwise the specified default value.</returns>
        public IReadOnlyCollection<string> GetMultiString(string valueAddress, IReadOnlyCollection<string> defaultValue)
        {
            try
            {
                return GetMultiString(valueAddress) ?? defaultValue;
            }
            catch (InvalidRegistryValueException)
            {
                Log.Warn("Unable to parse {0}\\{1} value '{2}' as a string set. Using default: {3}", registryRootPath, valueAddress, GetValue(valueAddress), defaultValue);
                return defaultValue;
            }
        }

        /// <summary>
        /// Sets a registry value at the specified address.
        /// </summary>
        /// <param name="valueAddress">The registry value address.</param>
        /// <param name="value">The value to set; may not be null.</param>
        /// <param name="valueKind">How the registry should store the value.</param>
        /// <param name="isProtectedKey">True to protect this key for unprivileged users.</param>
        /// <exception cref="ArgumentNullException">Thrown if the value is null.</exception>
        /// <exception cref="RegistryAccessException">Thrown in case of a problem accssing the registry or undefined behavior (null value).</exception>
        private void Set(string valueAddress, object value, RegistryValueKind valueKind, bool isProtectedKey = false)
        {
            Parameter.RequiresNotNull(value);

            RegistryValueAddress address = ParseValueAddress(valueAddress);

            try
            {
                if (isProtectedKey)
                {
                    // The protected variant creates the key through CreateProtectedRegistryKey.
                    // Both branches create any missing keys on the path.
                    using (IRegistryKeyWrapper key = registryWrapper.CreateProtectedRegistryKey(registryHive, registryView, address.ValuePath))
                    {
                        key.SetValue(address.ValueName, value, valueKind);
                    }
                }
                else
                {
                    using (IRegistryKeyWrapper key = registryWrapper.CreateRegistryKey(registryHive, registryView, address.ValuePath))
                    {
                        key.SetValue(address.ValueName, value, valueKind);
                    }
                }
            }
            catch (UnauthorizedAccessException e)
            {
                string message = StringFormat.InvariantCulture("Access denied for: {0}  \\  {1}", registryRootPath, valueAddress);
                Log.Error(message);
                throw new RegistryAccessException(message, e);
            }
            catch (System.Security.SecurityException e)
            {
                string message = StringFormat.InvariantCulture("Permission denied to get the value {0}  \\  {1}", registryRootPath, valueAddress);
                Log.Error(message);
                throw new RegistryAccessException(message, e);
            }
            catch (System.IO.IOException e)
            {
                string message = StringFormat.InvariantCulture("Could not create registry key: {0}  \\  {1}", registryRootPath, valueAddress);
                Log.Error(message);
                throw new RegistryAccessException(message, e);
            }
        }

        /// <summary>
        /// Flattens the tree into relative address and value pairs. A duplicate address makes Add
        /// throw.
        /// </summary>
        private void RecursiveBuildValueTree(string path, IDictionary<string, object> result)
        {
            using (IRegistryKeyWrapper key = registryWrapper.OpenRegistryKey(registryHive, registryView, addressParser.Combine(registryRootPath, path), writable: false))
            {
                if (key == null)
                {
                    return;
                }

                // The subkey names are taken before the values are enumerated and are then used
                // for the recursion.
                string[] subKeyNames = key.GetSubKeys();

                foreach (string valueName in key.GetValueNames())
                {
                    string address = addressParser.Combine(path, valueName);
                    result.Add(address, key.GetValue(valueName));
                }

                foreach (string subKeyName in subKeyNames)
                {
                    string address = addressParser.Combine(path, subKeyName);
                    RecursiveBuildValueTree(address, result);
                }
            }
        }

        private RegistryValueAddress ParseValueAddress(string valueAddress)
        {
            return addressParser.Parse(registryRootPath, valueAddress);
        }

        private void CopyKey(string fromKeyName, string toKeyName)
        {
            string fromKeyPath = addressParser.Combine(registryRootPath, fromKeyName);
            string toKeyPath = addressParser.Combine(registryRootPath, toKeyName);
            RecurseCopyKey(fromKeyPath, toKeyPath);
        }

        /// <summary>
        /// The destination is created before the source is opened. If the source is missing,
        /// fromKey is null and the loop throws after an empty destination key has already been
        /// created.
        /// </summary>
        private void RecurseCopyKey(string fromKeyPath, string toKeyPath)
        {
           using (IRegistryKeyWrapper toKey = registryWrapper.CreateRegistryKey(registryHive, registryView, toKeyPath))
            using (IRegistryKeyWrapper fromKey = registryWrapper.OpenRegistryKey(registryHive, registryView, fromKeyPath, writable: false))
           {
               foreach (var valueName in fromKey.GetValueNames())
               {
                   object value = fromKey.GetValue(valueName);
                   // The original kind, such as ExpandString or MultiString, is copied so the
                   // copied value keeps its stored type.
                   RegistryValueKind valueKind = fromKey.GetValueKind(valueName);
                   toKey.SetValue(valueName, value, valueKind);
               }

               foreach (var subKeyName in fromKey.GetSubKeys())
               {
                   string subKeyFromPath = addressParser.Combine(fromKeyPath, subKeyName);
                   string subKeyToPath = addressParser.Combine(toKeyPath, subKeyName);
                   RecurseCopyKey(subKeyFromPath, subKeyToPath);
               }
           }
        }

        /// <summary>
        /// Recursively walks through the registry tree, removing registry key values or subfolders at the specified
        /// relative paths (<paramref name="relativePath" /> composed with the recursive names of each value or subfolder).
        /// Deletion stops at any registry value or subfolder whose full path can be found in
        /// <paramref name="addressesToKeep" />.
        /// </summary>
        /// <param name="keyPath">The full path to the key to evaluate for possible deletion.</param>
        /// <param name="relativePath">The relative path (from the root) to the key to evaluate for possible deletion.</param>
        /// <param name="addressesToKeep">A collection of relative value addresses to keep.</param>
        /// <returns><see langword="true"/> if all registry values and subfolders were deleted or preserved by comparing those
        /// relative paths against the entries in <paramref name="addressesToKeep" />; otherwise <see langword="false"/>.</returns>
        private bool DeleteContentsExcept(string keyPath, string relativePath, IReadOnlyCollection<string> addressesToKeep)
        {
            using (IRegistryKeyWrapper key = registryWrapper.OpenRegistryKey(registryHive, registryView, keyPath, true))
            {
                if (key == null)
                {
                    return true;
                }

                bool anyKept = false;

                foreach (string valueName in key.GetValueNames())
                {
                    // Kept addresses are compared without regard to case, matching how the
                    // registry treats names.
                    if (addressesToKeep.Contains(CombineAddress(relativePath, valueName), StringComparer.OrdinalIgnoreCase))
                    {
                        anyKept = true;
                    }
                    else
                    {
                        key.DeleteValue(valueName, false);
                    }
                }

                foreach (string subKeyName in key.GetSubKeys())
                {
                    // A listed subfolder is kept whole. Any other child subtree is deleted whole
                    // only when nothing inside it was kept; otherwise it stays, and so does this key.
                    if (addressesToKeep.Contains(CombineAddress(relativePath, subKeyName), StringComparer.OrdinalIgnoreCase))
                    {
                        anyKept = true;
                    }
                    else if (DeleteContentsExcept(CombineAddress(keyPath, subKeyName), CombineAddress(relativePath, subKeyName), addressesToKeep))
                    {
                        key.DeleteSubKeyTree(subKeyName, false);
                    }
                    else
                    {
                        anyKept = true;
                    }
                }

                // True means this key is now empty of anything to keep and can be removed by the
                // caller.
                return !anyKept;
            }
        }

        private static string CombineAddress(string path, string name)
        {
            // An empty path yields the bare name, so top-level entries do not get a leading
            // backslash.
            return string.IsNullOrEmpty(path) ? name : (path + @"\" + name);
        }

        private object GetValue(string valueAddress)
        {
            RegistryValueAddress address = ParseValueAddress(valueAddress);
            try
            {
                using (IRegistryKeyWrapper key = registryWrapper.OpenRegistryKey(registryHive, registryView, address.ValuePath, writable: false))
                {
                    // A missing key yields null, the same as a missing value.
                    return key?.GetValue(address.ValueName);
                }
            }
            catch (System.Security.SecurityException e)
            {
                string message = StringFormat.InvariantCulture("Permission denied to get the value {0}  \\  {1}", registryRootPath, valueAddress);
                Log.Error(message);
                throw new RegistryAccessException(message, e);
            }
            catch (System.IO.IOException e)
            {
                string message = StringFormat.InvariantCulture("Value marked for deletion: {0}  \\  {1}", registryRootPath, valueAddress);
                Log.Error(message);
                throw new RegistryAccessException(message, e);
            }
            catch (UnauthorizedAccessException e)
            {
                string message = StringFormat.InvariantCulture("Access denied for: {0}  \\  {1}", registryRootPath, valueAddress);
                Log.Error(message);
                throw new RegistryAccessException(message, e);
            }
        }
    }
}
