using Microsoft.Win32;

namespace CA.Core.RegistryAccess
{
    /// <summary>
    /// Creates registry accessors rooted at a path of the local machine or current user hive.
    /// </summary>
    public interface IRegistryAccessorFactory
    {
        IRegistryAccessor Create(RegistryHive hive, RegistryView registryView, string basePath);

        IRegistryAccessor CreateLocal64(string path);

        IRegistryAccessor CreateLocal32(string path);

        IRegistryAccessor CreateLocal(string path);

        IRegistryAccessor CreateCurrentUser64(string path);

        IRegistryAccessor CreateCurrentUser32(string path);

        IRegistryAccessor CreateCurrentUser(string path);
    }
}
