using Microsoft.Win32;

namespace CA.Core.RegistryAccess.Private
{
    /// <summary>
    /// Hands each call on to the wrapped RegistryKey; Dispose closes it.
    /// </summary>
    public class RegistryKeyWrapper : IRegistryKeyWrapper
    {
        private readonly RegistryKey registryKey;

        public RegistryKeyWrapper(RegistryKey registryKey)
        {
            this.registryKey = registryKey;
        }

        public string Name => registryKey.Name;

        public object GetValue(string keyName) => registryKey.GetValue(keyName);

        public string[] GetSubKeys() => registryKey.GetSubKeyNames();

        public string[] GetValueNames() => registryKey.GetValueNames();

        public RegistryValueKind GetValueKind(string valueName) => registryKey.GetValueKind(valueName);

        public void SetValue(string keyName, object value, RegistryValueKind valueKind)
        {
            // Unknown means "infer the kind from the value"; Mono's registry accepts that only
            // through the two-argument SetValue.
            if (valueKind == RegistryValueKind.Unknown)
            {
                registryKey.SetValue(keyName, value);
            }
            else
            {
                registryKey.SetValue(keyName, value, valueKind);
            }
        }

        public void DeleteSubKeyTree(string subKeyName, bool throwOnMissingSubKey) => registryKey.DeleteSubKeyTree(subKeyName, throwOnMissingSubKey);

        public void DeleteValue(string valueName, bool throwOnMissingValue) => registryKey.DeleteValue(valueName, throwOnMissingValue);

        public IRegistryKeyWrapper OpenSubKey(string subKeyName)
        {
            RegistryKey subKey = registryKey.OpenSubKey(subKeyName);
            return subKey == null ? null : new RegistryKeyWrapper(subKey);
        }

        public void Dispose() => registryKey.Dispose();
    }
}
