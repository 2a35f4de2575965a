namespace CA.Core.Tests.Host
{
    using System;

    using CA.Core.ApplicationSettings;

    /// <summary>
    /// Does the host program's start-up part for SettingsService: initializes it once and registers the
    /// host's settings (the same instances the container hands out).
    /// </summary>
    public static class HostSettings
    {
        private static readonly object Sync = new object();

        public static void EnsureRegistered()
        {
            lock (Sync)
            {
                try
                {
                    SettingsService.Init();
                }
                catch (InvalidOperationException)
                {
                    // Already initialized by another part of the host.
                }

                TryRegister(TestHost.Resolve<IProductInformation>());
                TryRegister(TestHost.Resolve<ILocations>());
                TryRegister(TestHost.Resolve<IServerAdminSettings>());
                TryRegister(TestHost.Resolve<IServerDefaultValues>());
            }
        }

        private static void TryRegister<T>(T implementation)
        {
            try
            {
                SettingsService.Get<T>();
            }
            catch (InvalidOperationException)
            {
                SettingsService.Register(implementation);
            }
        }
    }
}
