namespace CA.Core.Tests
{
    using System;
    using System.Collections.Generic;

    using CA.Core.Localization;
    using CA.Core.RegistryAccess;
    using CA.Core.RegistryUpgrade;
    using CA.Core.RegistryUpgrade.Scripts;
    using CA.Core.Tests.Host;

    using Microsoft.Win32;

    using Xunit;

    /// <summary>
    /// Runs against Mono's file-backed registry; every test works under its own key and deletes it.
    /// </summary>
    public class RegistryTests
    {
        private static string NewTestKeyPath() => $@"SOFTWARE\CA.Core.Tests.{Guid.NewGuid():N}";

        private static IRegistryAccessor NewTestAccessor() =>
            TestHost.Resolve<IRegistryAccessorFactory>().CreateCurrentUser(NewTestKeyPath());

        [Fact]
        public void REG_1_WritesAndReadsTypedValuesUnderARootPath()
        {
            var registry = NewTestAccessor();
            try
            {
                registry.Set(@"Sub\Name", "text");
                registry.Set("Count", 42);
                registry.Set("Enabled", true);
                registry.Set(new Dictionary<string, object> { { "Hosts", new[] { "a", "b" } } });

                Assert.Equal("text", registry.GetString(@"Sub\Name"));
                Assert.Equal(42, registry.GetInteger("Count"));
                Assert.True(registry.GetBoolean("Enabled"));
                Assert.Equal(new[] { "a", "b" }, registry.GetMultiString("Hosts"));
                Assert.Equal(4, registry.GetAllSubValues().Count);

                registry.RenameSubKey("Sub", "Moved");
                Assert.Equal("text", registry.GetString(@"Moved\Name"));
                Assert.False(registry.SubKeyExists("Sub"));

                using (var old = new OldRegistryAccessor(Registry.CurrentUser.OpenSubKey(registry.RootPath, writable: true)))
                {
                    old.Set("Old", 7);
                    Assert.Equal(7, old.GetInteger("Old"));
                }
            }
            finally
            {
                registry.DeleteRootKey();
            }

            Assert.False(registry.SubKeyExists(string.Empty));
        }

        [Fact]
        public void REG_2_RunsChainedUpgradeScriptsOnceAndStoresTheVersion()
        {
            var paths = new TestRegistryPaths(NewTestKeyPath());
            var versions = TestHost.Resolve<Func<IKnownRegistryPaths, IVersionNumberAccessor>>()(paths);
            var manager = TestHost.Resolve<Func<IVersionNumberAccessor, RegistryType, int, IUpgradeManager>>()(
                versions, RegistryType.ClientRegistryCurrentUser, 3);
            var ran = new List<int>();
            manager.AddTransition(new Script(2, 3, ran));
            manager.AddTransition(new Script(1, 2, ran));
            try
            {
                manager.PerformUpgrade();
                manager.PerformUpgrade();

                Assert.Equal(new[] { 1, 2 }, ran);
                Assert.Equal(3, versions.GetVersion(RegistryType.ClientRegistryCurrentUser));
            }
            finally
            {
                TestHost.Resolve<IRegistryAccessorFactory>().CreateCurrentUser(paths.ClientBasePath).DeleteRootKey();
            }
        }

        [Fact]
        public void REG_8_ReadsTheMeasurementSystemOfTheUser()
        {
            const string International = @"Control Panel\International";
            bool existed = Registry.CurrentUser.OpenSubKey("Control Panel") != null;
            using (var key = Registry.CurrentUser.CreateSubKey(International))
            {
                object before = key.GetValue("iMeasure");
                var service = TestHost.Resolve<IMeasurementSystemService>();
                try
                {
                    key.SetValue("iMeasure", "1");
                    Assert.Equal(MeasurementSystem.US, service.GetMeasurementSystem());
                    key.SetValue("iMeasure", "0");
                    Assert.Equal(MeasurementSystem.Metric, service.GetMeasurementSystem());
                }
                finally
                {
                    if (before != null)
                    {
                        key.SetValue("iMeasure", before);
                    }
                    else
                    {
                        key.DeleteValue("iMeasure", false);
                    }
                }
            }

            if (!existed)
            {
                Registry.CurrentUser.DeleteSubKeyTree("Control Panel", false);
            }
        }

        [Fact]
        public void WronglyTypedValuesGiveTheDefaultOrThrow()
        {
            var registry = NewTestAccessor();
            try
            {
                registry.Set("Count", "many");
                registry.Set("Flag", 2);

                Assert.Equal(5, registry.GetInteger("Count", 5));
                Assert.Throws<InvalidRegistryValueException>(() => registry.GetBoolean("Flag"));
                Assert.True(registry.GetBoolean("Flag", true));
                Assert.Equal("fallback", registry.GetString("Missing", "fallback"));
            }
            finally
            {
                registry.DeleteRootKey();
            }
        }

        [Fact]
        public void DeletesValuesAndKeepsOnlyTheListedOnes()
        {
            var registry = NewTestAccessor();
            try
            {
                registry.SetProtected("Secret", "s");
                registry.Set(@"Keep\Value", 1);
                registry.Set(@"Drop\Value", 2);
                registry.Set("Gone", 3);
                registry.Set(@"Folder\Inner\Value", 4);

                registry.DeleteValue("Gone");
                registry.DeleteValue("Gone");
                registry.DeleteRootKeyExcept(new[] { @"Keep\Value", "Secret", "Folder" });

                Assert.Null(registry.GetInteger("Gone"));
                Assert.Equal("s", registry.GetString("Secret"));
                Assert.Equal(1, registry.GetInteger(@"Keep\Value"));
                Assert.Equal(4, registry.GetInteger(@"Folder\Inner\Value"));
                Assert.False(registry.SubKeyExists("Drop"));
            }
            finally
            {
                registry.DeleteRootKey();
            }
        }

        [Fact]
        public void RefusesToDeleteATopLevelKey()
        {
            var registry = TestHost.Resolve<IRegistryAccessorFactory>().CreateCurrentUser("SOFTWARE");

            Assert.Throws<ArgumentException>(() => registry.DeleteRootKey());
        }

        [Fact]
        public void AnUpgradeScriptCycleIsRefused()
        {
            var paths = new TestRegistryPaths(NewTestKeyPath());
            var versions = TestHost.Resolve<Func<IKnownRegistryPaths, IVersionNumberAccessor>>()(paths);
            var manager = TestHost.Resolve<Func<IVersionNumberAccessor, RegistryType, int, IUpgradeManager>>()(
                versions, RegistryType.ClientRegistryCurrentUser, 4);
            var ran = new List<int>();
            manager.AddTransition(new Script(1, 2, ran));
            manager.AddTransition(new Script(2, 1, ran));

            Assert.Throws<InvalidOperationException>(() => manager.PerformUpgrade());
            Assert.Empty(ran);
            Assert.Equal(1, versions.GetVersion(RegistryType.ClientRegistryCurrentUser));
        }

        private sealed class TestRegistryPaths : IKnownRegistryPaths
        {
            public TestRegistryPaths(string path)
            {
                ServerBasePath = ClientBasePath = CloudServicePath = UpdateServiceAgentPath = path;
            }

            public string ServerBasePath { get; }

            public string ClientBasePath { get; }

            public string CloudServicePath { get; }

            public string UpdateServiceAgentPath { get; }
        }

        private sealed class Script : IRegistryUpgradeScript
        {
            private readonly List<int> ran;

            public Script(int fromVersion, int toVersion, List<int> ran)
            {
                FromVersion = fromVersion;
                ToVersion = toVersion;
                this.ran = ran;
            }

            public int FromVersion { get; }

            public int ToVersion { get; }

            public void Upgrade() => ran.Add(FromVersion);
        }
    }
}
