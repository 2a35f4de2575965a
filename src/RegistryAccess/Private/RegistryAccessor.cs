namespace CA.Core.RegistryAccess.Private
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Telvonex.Core.Contracts;
    using Telvonex.Core.Logging;
    using CA.Core.Text.FormattingTools;
    using Microsoft.Win32;

    /// <summary>Provides methods to add, delete, change and get registry values.</summary>
    public class RegistryAccessor : IRegistryAccessor
    {
        #region Fields

        /// <summary>
        /// All registry access goes through this wrapper so tests can substitute it; the default
        /// constructor supplies the real one.
        /// </summary>
        private readonly IRegistryWrapper registryWrapper;

        private readonly IRegistryValueAddressParser addressParser;

        private readonly RegistryHive registryHive;

        private readonly RegistryView registryView;

        /// <summary>
        /// Every value address is resolved relative to this path, and it also appears in every log
        /// and exception message.
        /// </summary>
        private readonly string registryRootPath;

        /// <summary>Initializes a new instance of the <see cref="RegistryAccessor" /> class.</summary>
        /// <param name="registryHive">The registry hive.</param>
        /// <param name="registryView">The registry view.</param>
        /// <param name="registryRootPath">The registry root path.</param>
        public RegistryAccessor(RegistryHive registryHive, RegistryView registryView, string registryRootPath)
            : this(new RegistryWrapper(), new RegistryValueAddressParser(), registryHive, registryView, registryRootPath)
        {
        }

        /// <summary>Initializes a new instance of the <see cref="RegistryAccessor" /> class.</summary>
        /// <param name="registryWrapper">The registry wrapper.</param>
        /// <param name="addressParser">The address parser.</param>
        /// <param name="registryHive">The registry hive.</param>
        /// <param name="registryView">The registry view.</param>
        /// <param name="registryRootPath">The registry root path.</param>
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

        #endregion Constructor

        #region IRegistryAccessor

        /// <summary>Gets the string.</summary>
        /// <param name="valueAddress">The value address.</param>
        /// <returns>The string value or <code>null</code> if the value does not exist.</returns>
        /// <exception cref="InvalidRegistryValueException">The value is not a string.</exception>
        public string GetString(string valueAddress)
        {
            // A missing key and a missing value both come back as null here, so this method
            // returns null for both.
            var registryValue = GetValue(valueAddress);

            string result = null;

            if (registryValue != null)
            {
                // The check is exact: a registry value of any other kind, such as a DWORD read as
                // a boxed int, is rejected rather than converted.
                if (registryValue.GetType() != typeof(string))
                {
                    throw new InvalidRegistryValueException("The value of {0} (type: {1}) is not of the expected type (string)".InvariantCulture(valueAddress, registryValue.GetType()));
                }

                result = (string)registryValue;
            }

            return result;
        }

        /// <summary>Gets the string.</summary>
        /// <param name="valueAddress">The value address.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>The string value or the default value if the value does not exist.</returns>
        public string GetString(string valueAddress, string defaultValue)
        {
            try
            {
                // A stored value that is present but of the wrong type is logged and replaced by
                // the default, while a missing value falls back silently.
                return GetString(valueAddress) ?? defaultValue;
            }
            catch (InvalidRegistryValueException)
            {
                // The registry is read a second time only to put the offending raw value into the
                // log; this read can itself throw a RegistryAccessException.
                Log.Warn("Unable to parse {0}\\{1} value '{2}' as a string. Using default: {3}", this.registryRootPath, valueAddress, this.GetValue(valueAddress), defaultValue);
                return defaultValue;
            }
        }

        /// <summary>Gets the integer.</summary>
        /// <param name="valueAddress">The value address.</param>
        /// <returns>The integer value or <code>null</code> if the value does not exist.</returns>
        /// <exception cref="InvalidRegistryValueException">The value is not an integer.</exception>
        public int? GetInteger(string valueAddress)
        {
            var registryValue = GetValue(valueAddress);

            int? result = null;

            if (registryValue != null)
            {
                // Only boxed int values pass, and the registry API returns those for DWORD values,
                // so QWORD and string values are rejected.
                if (registryValue.GetType() != typeof(int))
                {
                    throw new InvalidRegistryValueException("The value of {0} (type: {1}) is not of the expected type (int)".InvariantCulture(valueAddress, registryValue.GetType()));
                }

                result = (int)registryValue;
            }

            return result;
        }

        /// <summary>Gets the integer.</summary>
        /// <param name="valueAddress">The value address.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>The integer value or the default value if the value does not exist.</returns>
        public int GetInteger(string valueAddress, int defaultValue)
        {
            int result;

            try
            {
                var integer = this.GetInteger(valueAddress);
                // Zero is a real stored value here and is kept; only a missing value becomes the
                // default.
                result = integer.HasValue ? integer.Value : defaultValue;
            }
            catch (InvalidRegistryValueException)
            {
                Log.Warn("Unable to parse {0}\\{1} value '{2}' as a integer. Using default: {3}", this.registryRootPath, valueAddress, this.GetValue(valueAddress), defaultValue);
                result = defaultValue;
            }

            return result;
        }

        /// <summary>Gets the boolean.</summary>
        /// <param name="valueAddress">The value address.</param>
        /// <returns>The boolean value or <code>null</code> if the value does not exist.</returns>
        /// <exception cref="InvalidRegistryValueException">The value is neither 0 nor 1.</exception>
        public bool? GetBoolean(string valueAddress)
        {
            // A boolean is stored as a DWORD, so a value of the wrong type throws from GetInteger
            // before the 0 or 1 check runs.
            var integerValue = this.GetInteger(valueAddress);

            bool? result = null;

            if (integerValue.HasValue)
            {
                if (integerValue.Value == 0)
                {
                    result = false;
                }
                else if (integerValue.Value == 1)
                {
                    result = true;
                }
                else
                {
                    // Any integer other than 0 or 1, for example 2 or -1, is rejected rather than
                    // read as true.
                    throw new InvalidRegistryValueException("The value of {0} is {1}. A boolean value only supports 0 or 1".InvariantCulture(valueAddress, integerValue.Value));
                }
            }

            return result;
        }

        /// <summary>Gets the boolean.</summary>
        /// <param name="valueAddress">The value address.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>The boolean value or the default value if the value does not exist.</returns>
        public bool GetBoolean(string valueAddress, bool defaultValue)
        {
            bool result;

            try
            {
                var value = this.GetBoolean(valueAddress);
                result = value.HasValue ? value.Value : defaultValue;
            }
            catch (InvalidRegistryValueException)
            {
                // This catch covers both a non-integer value and an integer outside 0 and 1, and
                // both give the default.
                Log.Warn("Unable to parse {0}\\{1} value '{2}' as a boolean. Using default: {3}", this.registryRootPath, valueAddress, this.GetValue(valueAddress), defaultValue);
                result = defaultValue;
            }

            return result;
        }

        /// <summary>Sets the specified value address.</summary>
        /// <param name="valueAddress">The value address.</param>
        /// <param name="value">The value.</param>
        /// <exception cref="ArgumentNullException"><paramref name="valueAddress" /> or<paramref name="value" />is null.</exception>
        public void Set(string valueAddress, string value)
        {
            // An empty address is rejected here as well, even though the exception type suggests
            // only null.
            if (string.IsNullOrEmpty(valueAddress))
            {
                throw new ArgumentNullException("valueAddress");
            }

            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            this.Set(valueAddress, value, RegistryValueKind.String);
        }

        /// <summary>Sets the specified value address.</summary>
        /// <param name="valueAddress">The value address.</param>
        /// <param name="value">The value.</param>
        /// <exception cref="ArgumentNullException"><paramref name="valueAddress" /> is null.</exception>
        public void Set(string valueAddress, int value)
        {
            if (string.IsNullOrEmpty(valueAddress))
            {
                throw new ArgumentNullException("valueAddress");
            }

            this.Set(valueAddress, value, RegistryValueKind.DWord);
        }

        /// <summary>Sets the specified value address.</summary>
        /// <param name="valueAddress">The value address.</param>
        /// <param name="value">The value.</param>
        /// <exception cref="ArgumentNullException"><paramref name="valueAddress" /> is null.</exception>
        public void Set(string valueAddress, bool value)
        {
            if (string.IsNullOrEmpty(valueAddress))
            {
                throw new ArgumentNullException("valueAddress");
            }

            // Back up mechanism in WMI is not able to copy the value correctly if the value is set as Boolean.
            var result = value ? 1 : 0;
            this.Set(valueAddress, result, RegistryValueKind.DWord);
        }

        /// <summary>Links all sub values from current hive path to a dictionary.</summary>
        /// <returns>A  dictionary containing all nested sub values from current path.</returns>
        public IDictionary<string, object> GetAllSubValues()
        {
            var result = new Dictionary<string, object>();
            // An empty path starts the walk at the root key itself, so the dictionary keys are
            // paths relative to the root.
            this.RecursiveBuildValueTree(string.Empty, result);
            return result;
        }

        /// <summary>Links all elements of a dictionary to the registry.</summary>
        /// <param name="values">The values to set.</param>
        public void Set(IDictionary<string, object> values)
        {
            foreach (var value in values)
            {
                // RegistryValueKind.Unknown lets the registry API infer the kind from the runtime
                // type of each value; a null value fails the RequiresNotNull check in Set.
                this.Set(value.Key, value.Value, RegistryValueKind.Unknown);
            }
        }

        /// <summary>Determines whether a registry sub-path exists.</summary>
        /// <param name="subKeyPath">The sub key path.</param>
        /// <returns>True if sub-path exists, otherwise false.</returns>
        public bool SubKeyExists(string subKeyPath)
        {
            // The sub path is joined with a backslash directly rather than through the address
            // parser.
            var target = this.registryRootPath + "\\" + subKeyPath;
            using (var key = this.registryWrapper.OpenRegistryKey(this.registryHive, this.registryView, target, false))
            {
                if (key == null)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }

        /// <summary>Deletes the root key and all sub keys and values.</summary>
        /// <exception cref="ArgumentException">The root path has no parent key.</exception>
        public void DeleteRootKey()
        {
            // A path with no backslash has no parent key to delete it from, so the hive top level
            // can never be removed this way.
            if (!this.registryRootPath.Contains("\\"))
            {
                throw new ArgumentException("Cannot delete a root folder.");
            }

            // Parsing the root path with an empty base splits it into parent path and last key
            // name; for example, "A\\B\\C" would give parent "A\\B" and name "C", assuming the
            // parser splits at the last backslash.
            var valueAddress = this.addressParser.Parse(string.Empty, this.registryRootPath);

            using (var subKey = this.registryWrapper.OpenRegistryKey(this.registryHive, this.registryView, valueAddress.ValuePath, true))
            {
                if (subKey == null)
                {
                    return;
                }

                // Passing false means a missing subtree is not an error, so the method stays
                // idempotent.
                subKey.DeleteSubKeyTree(valueAddress.ValueName, false);
            }
        }

        /// <summary>Deletes the specified value address.</summary>
        /// <param name="valueAddress">The value address.</param>
        /// <exception cref="RegistryAccessException">Thrown when deleting the value has caused UnauthorizedAccessException or SecurityException.</exception>
        public void DeleteValue(string valueAddress)
        {
            var address = this.ParseValueAddress(valueAddress);

            try
            {
                // A missing key is treated as an already deleted value and returns without error.
                using (var subKey = this.registryWrapper.OpenRegistryKey(this.registryHive, this.registryView, address.ValuePath, true))
                {
                    if (subKey == null)
                    {
                        return;
                    }

                    // A missing value is ignored as well, so deleting twice causes no error.
                    subKey.DeleteValue(address.ValueName, false);
                }
            }
            catch (UnauthorizedAccessException exception)
            {
                var errorMessage = "Access denied for: {0}  \\  {1}".InvariantCulture(this.registryRootPath, valueAddress);
                Log.Error(errorMessage);
                throw new RegistryAccessException(errorMessage, exception);
            }
            catch (System.Security.SecurityException exception)
            {
                var errorMessage = "Permission denied to get the value {0}  \\  {1}".InvariantCulture(this.registryRootPath, valueAddress);
                Log.Error(errorMessage);
                throw new RegistryAccessException(errorMessage, exception);
            }
        }

        /// <summary>Determines whether [is empty].</summary>
        /// <returns>True if the key exists and has neither sub keys nor values, otherwise false.</returns>
        public bool IsEmpty()
        {
            // A key that does not exist counts as not empty, which is why callers cannot use this
            // to test for existence.
            using (var key = this.registryWrapper.OpenRegistryKey(this.registryHive, this.registryView, this.registryRootPath, false))
            {
                if (key == null)
                {
                    return false;
                }

                var anySubKeys = key.GetSubKeys().Any();
                var anyValues = key.GetValueNames().Any();
                return !anySubKeys && !anyValues;
            }
        }

        #endregion

        #region Utility methods

        /// <summary>
        /// Reads a raw value and turns access and IO failures into RegistryAccessException after
        /// logging them; a missing key gives null.
        /// </summary>
        private object GetValue(string valueAddress)
        {
            var address = this.ParseValueAddress(valueAddress);

            try
            {
                using (var subKey = this.registryWrapper.OpenRegistryKey(this.registryHive, this.registryView, address.ValuePath, false))
                {
                    if (subKey == null)
                    {
                        return null;
                    }

                    // GetValue returns null for a missing value name, and the typed getters treat
                    // that null as absent.
                    return subKey.GetValue(address.ValueName);
                }
            }
            catch (System.Security.SecurityException exception)
            {
                var errorMessage = "Permission denied to get the value {0}  \\  {1}".InvariantCulture(this.registryRootPath, valueAddress);
                Log.Error(errorMessage);
                throw new RegistryAccessException(errorMessage, exception);
            }
            catch (System.IO.IOException exception)
            {
                var errorMessage = "Value marked for deletion: {0}  \\  {1}".InvariantCulture(this.registryRootPath, valueAddress);
                Log.Error(errorMessage);
                throw new RegistryAccessException(errorMessage, exception);
            }
            catch (UnauthorizedAccessException exception)
            {
                var errorMessage = "Access denied for: {0}  \\  {1}".InvariantCulture(this.registryRootPath, valueAddress);
                Log.Error(errorMessage);
                throw new RegistryAccessException(errorMessage, exception);
            }
        }

        private void Set(string valueAddress, object value, RegistryValueKind valueKind)
        {
            Parameter.RequiresNotNull(value);

            var address = this.ParseValueAddress(valueAddress);

            try
            {
                // The key path is created if it does not exist, so writes never fail because of
                // missing parent keys.
                using (var subKey = this.registryWrapper.CreateRegistryKey(this.registryHive, this.registryView, address.ValuePath))
                {
                    subKey.SetValue(address.ValueName, value, valueKind);
                }
            }
            catch (UnauthorizedAccessException exception)
            {
                var errorMessage = "Access denied for: {0}  \\  {1}".InvariantCulture(this.registryRootPath, valueAddress);
                Log.Error(errorMessage);
                throw new RegistryAccessException(errorMessage, exception);
            }
            catch (System.Security.SecurityException exception)
            {
                var errorMessage = "Permission denied to get the value {0}  \\  {1}".InvariantCulture(this.registryRootPath, valueAddress);
                Log.Error(errorMessage);
                throw new RegistryAccessException(errorMessage, exception);
            }
            catch (System.IO.IOException exception)
            {
                var errorMessage = "Value marked for deletion: {0}  \\  {1}".InvariantCulture(this.registryRootPath, valueAddress);
                Log.Error(errorMessage);
                throw new RegistryAccessException(errorMessage, exception);
            }
        }

        /// <summary>
        /// Depth first walk; values at each level are added before recursing into its subkeys.
        /// Dictionary.Add throws if two combined names collide.
        /// </summary>
        private void RecursiveBuildValueTree(string path, IDictionary<string, object> result)
        {
            // The relative path is recombined with the root each time, so every level opens its
            // key freshly from the hive.
            using (var startKey = this.registryWrapper.OpenRegistryKey(this.registryHive, this.registryView, this.addressParser.Combine(this.registryRootPath, path), false))
            {
                if (startKey == null)
                {
                    return;
                }

                var subKeyList = startKey.GetSubKeys();
                var valueNameList = startKey.GetValueNames();

                foreach (var valueName in valueNameList)
                {
                    var combinedValueName = this.addressParser.Combine(path, valueName);

                    result.Add(combinedValueName, startKey.GetValue(valueName));
                }

                foreach (var subkey in subKeyList)
                {
                    var subPath = this.addressParser.Combine(path, subkey);

                    this.RecursiveBuildValueTree(subPath, result);
                }
            }
        }

        /// <summary>Parses the value address.</summary>
        /// <param name="valueAddress">The value address.</param>
        /// <returns>A RegistryValue-object.</returns>
        private RegistryValueAddress ParseValueAddress(string valueAddress)
        {
            return this.addressParser.Parse(this.registryRootPath, valueAddress);
        }

        #endregion
    }
}
