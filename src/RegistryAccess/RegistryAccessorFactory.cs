/*
 * Builds registry accessors over a hive, view and base path, with shortcuts for the local machine
 * and current user hives that choose the 32-bit or 64-bit view.
 */
using System;
using Microsoft.Win32;

namespace CA.Core.RegistryAccess
{
    public class RegistryAccessorFactory : IRegistryAccessorFactory
    {
        private const bool IsUsing64BitRegistry = true;

        /// <summary>
        /// Every shortcut ends here, so each accessor gets the default registry wrapper and address
        /// parser.
        /// </summary>
        public IRegistryAccessor Create(RegistryHive hive, RegistryView registryView, string basePath)
        {
            return new RegistryAccessor(hive, registryView, basePath);
        }

        public IRegistryAccessor CreateLocal64(string path)
        {
            return Create(RegistryHive.LocalMachine, RegistryView.Registry64, path);
        }

        public IRegistryAccessor CreateLocal32(string path)
        {
            return Create(RegistryHive.LocalMachine, RegistryView.Registry32, path);
        }

        /// <summary>
        /// The view follows the operating system, not the running process: on a 64-bit system even
        /// a 32-bit process gets the 64-bit view.
        /// </summary>
        public IRegistryAccessor CreateLocal(string path)
        {
            if (Environment.Is64BitOperatingSystem)
            {
                return CreateLocal64(path);
            }

            return CreateLocal32(path);
        }

        public IRegistryAccessor CreateCurrentUser64(string path)
        {
            return Create(RegistryHive.CurrentUser, RegistryView.Registry64, path);
        }

        public IRegistryAccessor CreateCurrentUser32(string path)
        {
            return Create(RegistryHive.CurrentUser, RegistryView.Registry32, path);
        }

        /// <summary>
        /// Same rule as CreateLocal, applied to the current user hive.
        /// </summary>
        public IRegistryAccessor CreateCurrentUser(string path)
        {
            if (Environment.Is64BitOperatingSystem)
            {
                return CreateCurrentUser64(path);
            }

            return CreateCurrentUser32(path);
        }
    }
}
