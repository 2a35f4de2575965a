using Microsoft.Win32;

namespace CA.Core.RegistryAccess
{
    public static class RegistryHelper
    {
        /// <summary>
        /// Opens the base key of the hive in the given view. The caller disposes it.
        /// </summary>
        public static RegistryKey GetRootKey(RegistryHive registryHive, RegistryView registryView)
        {
            return RegistryKey.OpenBaseKey(registryHive, registryView);
        }
    }
}
