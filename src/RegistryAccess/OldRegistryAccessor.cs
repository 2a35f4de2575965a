using System;
using Telvonex.Core.Contracts;
using Telvonex.Core.Logging;
using Microsoft.Win32;
using CA.Core.Text.FormattingTools;

namespace CA.Core.RegistryAccess
{
    /// <summary>
    /// Wraps a single, already opened RegistryKey and reads its values directly by name. Disposing
    /// closes the key.
    /// </summary>
    public class OldRegistryAccessor : IDisposable
    {
        private readonly RegistryKey registryKey;
        private bool disposed;

        public OldRegistryAccessor(RegistryKey registryKey) : this(registryKey, allowNullKey: false)
        {
        }

        /// <summary>
        /// When allowNullKey is true, a null key gives a dummy accessor: reads return null and
        /// writes throw InvalidOperationException.
        /// </summary>
        public OldRegistryAccessor(RegistryKey registryKey, bool allowNullKey)
        {
            if (registryKey == null)
            {
                if (!allowNullKey)
                {
                    throw new ArgumentNullException("registryKey");
                }

                Log.Debug("RegistryAccessor's key is null - operating in dummy mode.");
            }

            this.registryKey = registryKey;
        }

        /// <summary>
        /// Gets a string registry key.
        /// </summary>
        /// <param name="keyName">The name of the key.</param>
        /// <returns>A <see cref="string"/> value of the key if it exists and is of the expected type; otherwise null.</returns>
        /// <exception cref="InvalidRegistryValueException">Thrown if the registry key value exists but is not of the expected type.</exception>
        public string GetString(string keyName)
        {
            var value = GetValue(keyName);
            string result = null;
            if (value != null)
            {
                if (value.GetType() != typeof(string))
                {
                    throw new InvalidRegistryValueException(
                        StringFormat.InvariantCulture(
                            "The value of {0} (type: {1}) is not of the expected type (string)",
                            keyName, value.GetType()));
                }

                result = (string)value;
            }
            return result;
        }

        /// <summary>
        /// Gets an integer registry key.
        /// </summary>
        /// <param name="keyName">The name of the key.</param>
        /// <returns>An <see cref="Nullable{Int32}"/> value of the key if it exists and is of the expected type; otherwise null.</returns>
        /// <exception cref="InvalidRegistryValueException">Thrown if the registry key value exists but is not of the expected type.</exception>
        public int? GetInteger(string keyName)
        {
            int? result = null;
            var value = GetValue(keyName);
            if (value != null)
            {
                if (value.GetType() != typeof(int))
                {
                    throw new InvalidRegistryValueException(
                        StringFormat.InvariantCulture(
                            "The value of {0} (type: {1}) is not of the expected type (int)",
                            keyName, value.GetType()));
                }

                result = (int)value;
            }
            return result;
        }

        /// <summary>
        /// Only 0 and 1 are accepted. Any other stored DWORD, for example 2, throws instead of
        /// being treated as true.
        /// </summary>
        public bool? GetBoolean(string keyName)
        {
            int? intValue = GetInteger(keyName);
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
                            keyName, intValue.Value));
                }
            }
            return result;
        }


        /// <summary>
        /// Sets the specified key to the specified value.
        /// </summary>
        /// <param name="keyName">
        /// The name of the registry value. 
        /// Note: If the value name given does not exist, it will be created; that is, 
        /// <see cref="Set(string, string)"/> acts as an append operation. If you want to edit an existing 
        /// value, the value name must exist. You can test if the object returned by 
        /// <see cref="GetInteger(string)"/> method or the <see cref="GetBoolean(string)"/> method 
        /// is equal to null or if the length of the returned string is zero.
        /// </param>
        /// <param name="value">The value to be stored in the registry key.</param>
        public void Set(string keyName, string value)
        {
            if (string.IsNullOrEmpty(keyName))
            {
                throw new ArgumentNullException("keyName");
            }
            Parameter.RequiresNotNull(value);

            Set(keyName, value, RegistryValueKind.String);
        }

        /// <summary>
        /// Sets the specified key to the specified value.
        /// </summary>
        /// <param name="keyName">
        /// The name of the registry value. 
        /// Note: If the value name given does not exist, it will be created; that is, 
        /// <see cref="Set(string, int)"/> acts as an append operation. If you want to edit an existing 
        /// value, the value name must exist. You can test if the object returned by 
        /// <see cref="GetInteger(string)"/> method or the <see cref="GetBoolean(string)"/> method 
        /// is equal to null or if the length of the returned string is zero.
        /// </param>
        /// <param name="value">The value to be stored in the registry key.</param>
        public void Set(string keyName, int value)
        {
            if (string.IsNullOrEmpty(keyName))
            {
                throw new ArgumentNullException("keyName");
            }

            Set(keyName, value, RegistryValueKind.DWord);
        }

        /// <summary>
        /// Sets the specified key to the specified value.
        /// </summary>
        /// <param name="keyName">
        /// The name of the registry value. 
        /// Note: If the value name given does not exist, it will be created; that is, 
        /// <see cref="Set(string, bool)"/> acts as an append operation. If you want to edit an existing 
        /// value, the value name must exist. You can test if the object returned by 
        /// <see cref="GetInteger(string)"/> method or the <see cref="GetBoolean(string)"/> method 
        /// is equal to null or if the length of the returned string is zero.
        /// </param>
        /// <param name="value">The value to be stored in the registry key.</param>
        public void Set(string keyName, bool value)
        {
            if (string.IsNullOrEmpty(keyName))
            {
                throw new ArgumentNullException("keyName");
            }

            // Booleans are stored as DWORD 0 or 1, so GetBoolean can read them back.
            int intValue = (value ? 1 : 0);
            Set(keyName, intValue, RegistryValueKind.DWord);
        }

        /// <summary>
        /// Disposes the registry accessor and cleans up unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Closes the key at most once. Later calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    if (registryKey != null)
                    {
                        registryKey.Close();
                    }
                }

                disposed = true;
            }
        }

        private object GetValue(string keyName)
        {
            if (string.IsNullOrEmpty(keyName))
            {
                throw new ArgumentNullException("keyName");
            }

            // In dummy mode every read behaves as if the value were missing.
            if (registryKey == null)
            {
                return null;
            }

            return registryKey.GetValue(keyName);
        }

        private void Set(string keyName, object value, RegistryValueKind valueKind)
        {
            if (registryKey == null)
            {
                Log.Error("RegistryAccessor's key is null. Set cannot be called!");
                throw new InvalidOperationException
                              ("The RegistryKey of this RegistryAccessor is null. Set cannot be called!");
            }
            registryKey.SetValue(keyName, value, valueKind);
        }
    }
}
