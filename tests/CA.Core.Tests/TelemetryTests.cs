namespace CA.Core.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    using CA.Core.ApplicationSettings;
    using CA.Core.Environments;
    using CA.Core.Environments.Private;
    using CA.Core.Telemetering;
    using CA.Core.Telemetering.Attributes;
    using CA.Core.Telemetering.ExceptionStatistics;
    using CA.Core.Telemetering.Models;
    using CA.Core.Telemetering.Private;
    using CA.Core.Telemetering.Private.TelemetryProcessors;
    using CA.Core.Tests.Host;

    using Microsoft.ApplicationInsights.Channel;
    using Microsoft.ApplicationInsights.DataContracts;
    using Microsoft.ApplicationInsights.Extensibility;
    using Microsoft.Win32;

    using Telvonex.Telemetry;

    using Xunit;

    public class TelemetryTests
    {
        /// <summary>The host's start-up part: creates the Telemetry facade once over the registered instance.</summary>
        private static readonly Lazy<Host.TelemetryInstance> Instance = new Lazy<Host.TelemetryInstance>(() =>
        {
            var instance = (Host.TelemetryInstance)TestHost.Resolve<ITelemetryInstance>();
            new Telemetry(instance, TestHost.Resolve<ITelemetryConfigurationService>());
            return instance;
        });

        private static IEnumerable<T> Sent<T>() => Instance.Value.Channel.SentItems.OfType<T>();

        [Fact]
        public void TEL_1_SendsEventsExceptionsPageViewsAndRecordsThroughTheInstance()
        {
            _ = Instance.Value;
            Telemetry.Event(TelemetryCategory.Program, "TEL1 event", new TelemetryProperties { { TelemetryProperty.ProductName, "p" } });
            Telemetry.PageView("saveButton", "Main", "Button", "Click");
            Telemetry.SendRecord(new TelemetryRecord { Category = TelemetryCategory.System, Label = "TEL1 record", Properties = new TelemetryProperties() }, sessionParseId: "s1");
            Telemetry.Exception(TelemetryCategory.Program, new InvalidOperationException("TEL1"), flush: true);

            var sentEvent = Sent<EventTelemetry>().Single(e => e.Name == "TEL1 event");
            Assert.Equal("p", sentEvent.Properties["ProductName"]);
            Assert.Equal("Program", sentEvent.Properties["Category"]);
            Assert.Equal("UserInteraction", Sent<EventTelemetry>().Single(e => e.Name == "Click save button button main").Properties["Category"]);
            Assert.Equal("s1", Sent<EventTelemetry>().Single(e => e.Name == "TEL1 record").Properties["SessionParseId"]);
            Assert.Contains(Sent<ExceptionTelemetry>(), e => e.Exception.Message == "TEL1");
        }

        [Fact]
        public void OnlyFatalExceptionsAreReportedAsFatalAndFlushIsHonoured()
        {
            _ = Instance.Value;
            Telemetry.Exception(TelemetryCategory.Program, new InvalidOperationException("TEL1 flushed"), flush: true);
            Assert.Equal(SeverityLevel.Error, Sent<ExceptionTelemetry>().Single(e => e.Exception.Message == "TEL1 flushed").SeverityLevel);

            Telemetry.FatalException(TelemetryCategory.Program, new InvalidOperationException("TEL1 fatal"));
            Assert.Equal(SeverityLevel.Critical, Sent<ExceptionTelemetry>().Single(e => e.Exception.Message == "TEL1 fatal").SeverityLevel);
        }

        private sealed class Source : ITelemetrySource
        {
            public Source(bool beforeClosing, Func<CancellationToken, IEnumerable<TelemetryRecord>> records)
            {
                SendTelemetryBeforeClosing = beforeClosing;
                Records = records;
            }

            public bool SendTelemetryBeforeClosing { get; }

            public Func<CancellationToken, IEnumerable<TelemetryRecord>> Records { get; }

            public Task<IEnumerable<TelemetryRecord>> GetTelemetryAsync(CancellationToken ct) => Task.FromResult(Records(ct));
        }

        private static TelemetryRecord Record(string label) => new TelemetryRecord { Category = TelemetryCategory.Telemetry, Label = label, Properties = new TelemetryProperties() };

        [Fact]
        public async Task TEL_2_CollectsTheSourcesRecordsBeforeClosing()
        {
            _ = Instance.Value;
            var service = new TelemetryService(new ITelemetrySource[]
            {
                new Source(true, _ => new[] { Record("TEL2 closing") }),
                new Source(false, _ => new[] { Record("TEL2 daily only") }),
            });

            await service.StopAsync();
            Telemetry.Flush();

            Assert.NotEmpty(Sent<EventTelemetry>().Single(e => e.Name == "TEL2 closing").Properties["SessionParseId"]);
            Assert.DoesNotContain(Sent<EventTelemetry>(), e => e.Name == "TEL2 daily only");
            Assert.IsType<TelemetryService>(TestHost.Resolve<ITelemetryService>());
        }

        private sealed class DailyService : TelemetryServiceBase
        {
            public override Task CallTelemetryMethodsAsync(CancellationToken ct) => Task.CompletedTask;
        }

        [Fact]
        public async Task StoppingDuringTheFirstWaitIsNoFailure()
        {
            _ = Instance.Value;
            var service = new DailyService();
            service.Start();
            service.Stop();
            await Task.Delay(300);
            Telemetry.Flush();

            Assert.DoesNotContain(Sent<ExceptionTelemetry>(), e => e.Exception is OperationCanceledException);
            service.Start();
            service.Stop();

            // Started on a thread whose context has not yet run the cancelled loop's ending, as a
            // busy UI thread would, so only Stop can make room for the next Start.
            var starter = new Thread(() =>
            {
                SynchronizationContext.SetSynchronizationContext(new BusyContext());
                service.Start();
            });
            starter.Start();
            starter.Join();
            service.Stop();
            service.Start();
            service.Stop();
        }

        private sealed class BusyContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state)
            {
            }
        }

        [Fact]
        public async Task TEL_3_CountsExceptionsPerGroupAndClearsThemOnceReported()
        {
            var service = TestHost.Resolve<IExceptionStatisticsService>();
            service.AddGroup(TelemetryCategory.Network, "TEL3", new[] { typeof(TimeoutException) });
            var exception = Thrown();
            service.AddException("TEL3", exception, "Read");
            service.AddException("TEL3", exception, "Read");
            service.AddException("TEL3", new TimeoutException(), "Read");

            var record = Assert.Single((await service.GetTelemetryAsync(CancellationToken.None)).Where(r => r.Properties[TelemetryProperty.ExceptionGroupId].Value == "TEL3"));
            Assert.Equal("2", record.Properties[TelemetryProperty.ExceptionGroupExceptionOccurences].Value);
            Assert.Equal(service.GetExceptionProblemId(exception).ToString(), record.Properties[TelemetryProperty.ExceptionGroupExceptionProblemId].Value);
            Assert.DoesNotContain(await service.GetTelemetryAsync(CancellationToken.None), r => r.Properties[TelemetryProperty.ExceptionGroupId].Value == "TEL3");
        }

        [Fact]
        public async Task TEL_3_AnIdAskedBeforeGroupingMatchesTheStatisticsSent()
        {
            var service = TestHost.Resolve<IExceptionStatisticsService>();
            service.AddGroup(TelemetryCategory.Network, "TEL3b");
            var exception = Thrown();
            var id = service.GetExceptionProblemId(exception);
            service.AddException("TEL3b", exception, "Read");

            var record = Assert.Single((await service.GetTelemetryAsync(CancellationToken.None)).Where(r => r.Properties[TelemetryProperty.ExceptionGroupId].Value == "TEL3b"));
            Assert.Equal(id.ToString(), record.Properties[TelemetryProperty.ExceptionGroupExceptionProblemId].Value);
        }

        private static Exception Thrown()
        {
            try
            {
                throw new IOException("TEL3");
            }
            catch (IOException e)
            {
                return e;
            }
        }

        [Fact]
        public void AProblemIdStaysTheSameInAnotherRun()
        {
            // A fixed value: an id seeded per process (System.HashCode) would differ on every run.
            Assert.Equal(1906678799, new ExceptionStatisticsService().GetExceptionProblemId(new ArgumentException("x")));
        }

        [Fact]
        public void EqualRecordsAreTreatedAsDuplicates()
        {
            TelemetryRecord Make(string a, string b) => new TelemetryRecord
            {
                Category = TelemetryCategory.System,
                Label = "r",
                Properties = new TelemetryProperties { { TelemetryProperty.ProductName, a }, { TelemetryProperty.ProgramVersion, b } },
            };

            Assert.Equal(2, new[] { Make("a", "1"), Make("a", "1"), Make("a", "2") }.Distinct(new TelemetryRecordEqualityComparer()).Count());
        }

        [Fact]
        public void TEL_5_StoresConsentAndIdentityInTheRegistry()
        {
            var configuration = TestHost.Resolve<ITelemetryConfigurationService>();
            var registryIO = TestHost.Resolve<ITelemetryRegistryIO>();
            var raised = new List<TelemetrySettingsChangedEventArgs>();
            configuration.TelemetrySettingsChanged += (_, e) => raised.Add(e);
            configuration.InitializeSettings();
            try
            {
                configuration.Disable();
                Assert.False(configuration.MayShareAnonymousData);
                Assert.False(registryIO.GetTelemetryEnabled());
                Assert.Equal(0, Registry.CurrentUser.OpenSubKey(TestHost.Resolve<CA.Core.RegistryAccess.IKnownRegistryPaths>().ClientBasePath).GetValue("Telemetry.MayShareAnonymousData"));
                Assert.False(raised.Last().MayShareAnonymousData);
            }
            finally
            {
                configuration.Enable();
            }

            Assert.True(configuration.MayShareAnonymousData);
            registryIO.SetHardwareHashes(new[] { "h1", "h2" });
            registryIO.SetHardwareHashes(new[] { "h3" });
            Assert.Equal(new[] { "h3" }, registryIO.GetHardwareHashes());
            Assert.Equal(1, ((IExtendedTelemetryContext)TestHost.Resolve<ITelemetryContext>()).HardwareHashCount);
            Assert.Contains("Telemetry.HardwareHash.0", registryIO.GetPersistentValueNames(TelvonexProductType.Client));
        }

        private sealed class Settings
        {
            [TelemetryProperty("Volume")]
            public int Volume { get; set; }

            [TelemetryProperty("Name")]
            public string Name { get; set; }

            public string Untracked { get; set; }
        }

        [Fact]
        public async Task TEL_6_DiffsPropertiesAndCountsMissingRemotingTypes()
        {
            Assert.Equal("{\"Volume\":{\"OldValue\":\"1\",\"NewValue\":\"2\"}}", TelemetryHelper.TryGetDiff(new Settings { Volume = 1, Name = "a", Untracked = "x" }, new Settings { Volume = 2, Name = "a", Untracked = "y" }));
            Assert.Null(TelemetryHelper.TryGetDiff(new Settings(), new Settings()));

            var handler = new RemotingTelemetryHandler();
            handler.MissingTypeDuringDeserialization("Asm", "T");
            handler.MissingTypeDuringDeserialization("Asm", "T");
            var record = Assert.Single(await handler.GetTelemetryAsync(CancellationToken.None));
            Assert.Equal("{\"missing\":{\"T, Asm\":2},\"missingRecast\":{}}", record.Properties[TelemetryProperty.MissingDeserializationTypes].Value);
            Assert.Empty(await handler.GetTelemetryAsync(CancellationToken.None));
        }

        private sealed class BuildConfiguration : IBuildConfiguration
        {
            public bool Debug { get; set; }

            public bool IsDebug() => Debug;
        }

        private sealed class Product : ProductInformation, IProductInformation
        {
            public new string ProductVersion { get; set; }
        }

        [Theory]
        [InlineData(true, "5.12", DeploymentEnvironment.Development)]
        [InlineData(false, "5.12", DeploymentEnvironment.Production)]
        [InlineData(false, "0.9", DeploymentEnvironment.Testing)]
        [InlineData(false, "beta", DeploymentEnvironment.Testing)]
        public void TEL_7_WorksOutTheDeploymentEnvironment(bool debug, string version, DeploymentEnvironment expected)
        {
            var provider = new DeploymentEnvironmentProvider(new BuildConfiguration { Debug = debug }, new Product { ProductVersion = version });

            Assert.Equal(expected, provider.GetDeploymentEnvironment());
        }

        [Fact]
        public void TEL_8_PlacesProductDataFolders()
        {
            HostSettings.EnsureRegistered();
            var product = TestHost.Resolve<IProductInformation>();

            Assert.Equal(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), product.CompanyName, product.ProductName), TelvonexEnvironment.ProductDataPath);
            Assert.Equal(Path.Combine(TelvonexEnvironment.ProductDataPath, "Core", "Client " + product.FileVersion), TelvonexEnvironment.VersionedProductDataPath);
            Assert.True(Directory.Exists(TelvonexEnvironment.CurrentWinUserLocalSettingsFolderPathWithVersionNumber));
            Assert.EndsWith(Path.Combine(product.ProductName + " Client", product.FileVersion), TelvonexEnvironment.CurrentWinUserLocalSettingsFolderPathWithVersionNumber);
        }

        private sealed class Next : ITelemetryProcessor
        {
            public List<ITelemetry> Items { get; } = new List<ITelemetry>();

            public void Process(ITelemetry item) => Items.Add(item);
        }

        private sealed class Lines : TraceListener
        {
            public List<string> Written { get; } = new List<string>();

            public override void Write(string message) => WriteLine(message);

            public override void WriteLine(string message)
            {
                lock (Written)
                    Written.Add(message);
            }
        }

        [Fact]
        public void TEL_9_LogsEachItemWithTheKeyMaskedAndHandsItOn()
        {
            var context = TestHost.Resolve<ITelemetryContext>();
            var next = new Next();
            var item = new EventTelemetry("TEL9 event");
            item.Context.InstrumentationKey = context.InstrumentationKey;
            item.Properties["Bare"] = context.InstrumentationKey.Replace("-", string.Empty);
            var lines = new Lines();
            Trace.Listeners.Add(lines);
            try
            {
                new TelemetryFileLogger(context).SetNext(next).Process(item);
            }
            finally
            {
                Trace.Listeners.Remove(lines);
            }

            var line = lines.Written.Single(l => l.Contains("TEL9 event"));
            Assert.Contains("EventTelemetry {", line);
            Assert.Contains("\"Bare\":\"0\"", line);
            Assert.DoesNotContain(context.InstrumentationKey, line);
            Assert.Same(item, Assert.Single(next.Items));
        }
    }

    /// <summary>Reads the process-wide default proxy, so it runs apart from the tests that set http_proxy.</summary>
    [Collection("http_proxy")]
    public class SystemTelemetryTests
    {
        [Fact]
        public async Task TEL_4_ReportsTheMachineSnapshotWithItsProxyPart()
        {
            var source = TestHost.Resolve<IEnumerable<ITelemetrySource>>().Single(s => s.GetType().Name == "SystemTelemetrySource");
            var records = (await source.GetTelemetryAsync(CancellationToken.None)).ToList();

            Assert.Equal("SystemSetup", records[0].Label);
            Assert.Equal(TestHost.Resolve<ITelemetryRegistryIO>().GetUserId(), records.Single(r => r.Label == "SystemIdentification").Properties[TelemetryProperty.UserId].Value);
            var proxy = records.Single(r => r.Label == "ProxyConfiguration").Properties;
            Assert.Equal("<DIRECT>", proxy[TelemetryProperty.ProxyAcsHttpSetting].Value);
            Assert.Equal("<DIRECT>", proxy[TelemetryProperty.ProxyAcsHttpsSetting].Value);
        }
    }
}
