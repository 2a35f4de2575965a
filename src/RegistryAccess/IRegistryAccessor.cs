using System.Collections.Generic;
using Microsoft.Win32;

namespace CA.Core.RegistryAccess
{
    /// <summary>
    /// Reads and writes typed registry values addressed relative to a root path in a fixed hive and view.
    /// </summary>
    public interface IRegistryAccessor
    {
        RegistryHive Hive { get; }

        string RootPath { get; }

        string GetString(string valueAddress);

        string GetString(string valueAddress, string defaultValue);

        int? GetInteger(string valueAddress);

        int GetInteger(string valueAddress, int defaultValue);

        bool? GetBoolean(string valueAddress);

        bool GetBoolean(string valueAddress, bool defaultValue);

        IReadOnlyCollection<string> GetMultiString(string valueAddress);

        IReadOnlyCollection<string> GetMultiString(string valueAddress, IReadOnlyCollection<string> defaultValue);

        void Set(string valueAddress, string value);

        void SetProtected(string valueAddress, string value);

        void Set(string valueAddress, int value);

        void Set(string valueAddress, bool value);

        void Set(IDictionary<string, object> values);

        IDictionary<string, object> GetAllSubValues();

        bool SubKeyExists(string subKeyPath);

        void RenameSubKey(string subKeyName, string newSubKeyName);

        void DeleteRootKey();

        void DeleteRootKeyExcept(IReadOnlyCollection<string> valueAddressesToKeep);

        void DeleteValue(string valueAddress);

        bool IsEmpty();
    }
}
