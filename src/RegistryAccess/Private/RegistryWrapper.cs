using System.Security.AccessControl;
using System.Security.Principal;
using Microsoft.Win32;

namespace CA.Core.RegistryAccess.Private
{
    /// <summary>
    /// Opens and creates keys under the base key of a hive and view. Missing keys open as null.
    /// </summary>
    public class RegistryWrapper : IRegistryWrapper
    {
        public IRegistryKeyWrapper OpenRegistryKey(RegistryHive registryHive, RegistryView registryView, string keyName, bool writable = false)
        {
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(registryHive, registryView))
            {
                RegistryKey key = baseKey.OpenSubKey(keyName, writable);
                return key == null ? null : new RegistryKeyWrapper(key);
            }
        }

        public IRegistryKeyWrapper CreateRegistryKey(RegistryHive registryHive, RegistryView registryView, string keyName)
        {
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(registryHive, registryView))
            {
                return new RegistryKeyWrapper(baseKey.CreateSubKey(keyName));
            }
        }

        public IRegistryKeyWrapper CreateProtectedRegistryKey(RegistryHive registryHive, RegistryView registryView, string keyName)
        {
            var security = new RegistrySecurity();
            security.SetAccessRuleProtection(isProtected: true, preserveInheritance: false);
            foreach (var sid in new[] { WellKnownSidType.LocalSystemSid, WellKnownSidType.BuiltinAdministratorsSid })
            {
                security.AddAccessRule(new RegistryAccessRule(
                    new SecurityIdentifier(sid, null),
                    RegistryRights.FullControl,
                    InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                    PropagationFlags.None,
                    AccessControlType.Allow));
            }

            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(registryHive, registryView))
            {
                return new RegistryKeyWrapper(baseKey.CreateSubKey(keyName, RegistryKeyPermissionCheck.ReadWriteSubTree, security));
            }
        }
    }
}
