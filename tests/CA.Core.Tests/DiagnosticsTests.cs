namespace CA.Core.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.ServiceProcess;
    using System.Threading;
    using System.Threading.Tasks;

    using CA.Core.ConnectionStatus;
    using CA.Core.Diagnostics;
    using CA.Core.GeoLocation;
    using CA.Core.Logging;
    using CA.Core.OS;
    using CA.Core.RegistryAccess;
    using CA.Core.ServerProcess;
    using CA.Core.StatusMonitor;
    using CA.Core.SystemReport;
    using CA.Core.Tests.Host;
    using CA.Core.Time;

    using Microsoft.Win32;

    using Telvonex.Core.Logging;

    using Xunit;

    /// <summary>
    /// DIAG jobs. Windows-only parts (WMI, P/Invoke, service control, Windows tools) are checked by
    /// reading; what runs under Mono is tested here.
    /// </summary>
    public class DiagnosticsTests
    {
        [Fact]
        public void DIAG_1_ExceptionsAreLoggedWithCleanedStackTraces()
        {
            Exception exception = null;
            Action thrower = () => throw new InvalidOperationException("diag-1");
            try
            {
                thrower();
            }
            catch (InvalidOperationException e)
            {
                exception = e;
            }

            var raw = exception.ToString();
            LoggingConfigurator.SetupExceptionDecoratorFunc();
            var lines = CaptureTrace(() => Log.Error("DIAG-1 failed", exception));

            // The raw trace names the compiler's lambda method; the cleaned one shows the lambda.
            Assert.Contains("b__", raw);
            var logged = string.Join("\n", lines.SkipWhile(l => !l.Contains("DIAG-1 failed")));
            Assert.Contains("diag-1", logged);
            Assert.Contains("+() => { }", logged);
            Assert.DoesNotContain("b__", logged);
            Assert.Equal(exception.ToStringCleaned(), exception.CleanUp().ToString());
        }

        [Fact]
        public void DIAG_1_UnobservedTaskFaultReachesTheHandlersListener()
        {
            var handled = new List<Exception>();
            ExceptionHandler.ActivateExceptionListeners((exception, properties, dump) => handled.Add(exception));

            // The listener above logs first; this later one only tells the loop below to stop.
            var reported = new ManualResetEventSlim();
            EventHandler<UnobservedTaskExceptionEventArgs> onReported = (sender, e) => reported.Set();
            TaskScheduler.UnobservedTaskException += onReported;
            var lines = CaptureTrace(() =>
            {
                // Mono scans stacks conservatively, so the task is dropped on a thread that ends,
                // and collected until its finalizer has reported it.
                var faulting = new Thread(() => FaultAndForget("diag-1-unobserved"));
                faulting.Start();
                faulting.Join();
                for (var round = 0; round < 50 && !reported.IsSet; round++)
                {
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                    Thread.Sleep(10);
                }
            });
            TaskScheduler.UnobservedTaskException -= onReported;

            Assert.Contains(lines, l => l.Contains("TaskScheduler.UnobservedTaskException") && l.Contains("ERROR"));
            Assert.Contains(lines, l => l.Contains("diag-1-unobserved"));
        }

        [Fact]
        public async Task DIAG_1_FaultedTaskGoesToTheCustomHandlerWithItsInvokerTime()
        {
            var handled = new TaskCompletionSource<Telemetering.TelemetryProperties>();
            ExceptionHandler.ActivateExceptionListeners((exception, properties, dump) =>
            {
                if (exception?.InnerException?.Message == "diag-1-crash")
                {
                    handled.TrySetResult(properties);
                }
            });

            Telvonex.Core.Threading.CrashOnFaulted.CrashOnFaultedTaskExtensions.CrashOnFaulted(
                Task.Run(() => throw new InvalidOperationException("diag-1-crash")));

            var done = await Task.WhenAny(handled.Task, Task.Delay(10000));
            Assert.Same(handled.Task, done);
            var properties = handled.Task.Result;
            Assert.Contains(properties, p => p.Key == Telemetering.TelemetryProperty.InvokedAt);
            Assert.Contains(properties, p => p.Key == Telemetering.TelemetryProperty.UnhandledExceptionSource);
        }

        [Fact]
        public async Task DIAG_2_ResourceMonitorGivesTheUsagesAsTelemetry()
        {
            var monitor = TestHost.Resolve<IResourceMonitor>();
            var records = (await monitor.GetTelemetryAsync(CancellationToken.None)).ToList();

            var record = Assert.Single(records);
            Assert.Equal(Telemetering.TelemetryCategory.ResourceMonitor, record.Category);
            Assert.Contains(record.Properties, p => p.Key == Telemetering.TelemetryProperty.ThreadCount);
            Assert.Contains(record.Properties, p => p.Key == Telemetering.TelemetryProperty.HandleCount);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void FaultAndForget(string message)
        {
            Task.Run(() => throw new InvalidOperationException(message)).ContinueWith(_ => { }).Wait();
        }

        [Fact]
        public void DIAG_2_ResourceMonitorLogsAPass()
        {
            var provider = new LogProvider();
            var settings = new MonitorSettings(TimeSpan.Zero, TimeSpan.FromMilliseconds(100), false);
            var lines = CaptureTrace(() =>
            {
                var monitor = new CA.Core.Diagnostics.ResourceMonitor(settings, new[] { provider });
                monitor.Start();
                Assert.True(provider.Asked.Wait(TimeSpan.FromSeconds(30)));
                monitor.Stop();
            });

            Assert.Contains(lines, l => l.Contains("Handle count:"));
            Assert.Contains(lines, l => l.Contains("Process threads:"));
            Assert.Contains(lines, l => l.Contains("Total .NET memory:"));
            Assert.Contains(lines, l => l.Contains("diag-2 entry"));
            Assert.DoesNotContain(lines, l => l.Contains("Resource monitor exception"));
        }

        [Fact]
        public void DIAG_2_MemorySizesKeepTheirSign()
        {
            Assert.Equal(
                string.Format("{0,7}", "-" + CA.Core.Text.DataSizeToString.GetByteSizeText(1024UL)),
                CA.Core.Diagnostics.Private.ResourceUsageHelpers.GetMemorySizeString(-1024L));
        }

        [Fact]
        public void DIAG_3_ThreadPoolAndTimeMonitorsLog()
        {
            var lines = CaptureTrace(() =>
            {
                using var threadPoolMonitor = new ThreadPoolMonitor();
                threadPoolMonitor.Start();
                using var timeMonitor = new TimeMonitor(TimeSpan.FromMilliseconds(50));
                timeMonitor.Start();
                Thread.Sleep(1500);
                timeMonitor.Stop();
                threadPoolMonitor.Stop();
            });

            Assert.Contains(lines, l => l.Contains("Thread pool available threads: worker:"));
            Assert.Contains(lines, l => l.Contains("Timer callback"));
        }

        [Fact]
        public void DIAG_3_ATimerCallbackThatOutlivesStopDoesNotThrow()
        {
            var monitor = new ThreadPoolMonitor();
            monitor.Start();
            monitor.Stop();

            // The callback was already running on a pool thread when Stop disposed the timer.
            var callback = typeof(ThreadPoolMonitor).GetMethod("TimerCallback", BindingFlags.NonPublic | BindingFlags.Instance);
            callback.Invoke(monitor, new object[] { null });
            monitor.Resume();
        }

        [Fact]
        public async Task DIAG_4_EventLogsAreBackedUpThroughTheNativeCalls()
        {
            var native = new FakeNativeMethods();
            var service = new EventLogsService(native, new TemporaryDirectoryService());
            var folder = service.CreateTemporaryDirectory();
            try
            {
                Assert.True(Directory.Exists(folder));
                Assert.True(await service.BackupEventLogsAsync(folder));
                Assert.Equal(new[] { "open Application", "backup " + Path.Combine(folder, "AppEvent.Evt"), "close", "open System", "backup " + Path.Combine(folder, "SysEvent.Evt"), "close" }, native.Calls);
            }
            finally
            {
                service.DeleteTemporaryDirectory(folder);
            }

            Assert.False(Directory.Exists(folder));
        }

        [Theory]
        [InlineData(false, true)]
        [InlineData(true, false)]
        public async Task DIAG_4_FailedEventLogBackupGivesFalse(bool openFails, bool backupFails)
        {
            var native = new FakeNativeMethods { OpenFails = openFails, BackupFails = backupFails };
            var service = new EventLogsService(native, new TemporaryDirectoryService());

            Assert.False(await service.BackupEventLogsAsync(Path.GetTempPath()));
            Assert.Equal(native.Calls.Count(c => c.StartsWith("open", StringComparison.Ordinal) && !openFails), native.Calls.Count(c => c == "close"));
        }

        [Fact]
        public void DIAG_4_ServiceListIsEmptyWithoutScExe()
        {
            Assert.Equal(string.Empty, ListServices.AllServices());
        }

        [Fact]
        public void DIAG_5_RegistryValuesAreDumpedFromTheRegistry()
        {
            var paths = TestHost.Resolve<IKnownRegistryPaths>();
            var subKey = paths.ServerBasePath + @"\Diag5-" + Guid.NewGuid().ToString("N");
            var created = FirstMissingKey(subKey);
            try
            {
                using (var key = Registry.LocalMachine.CreateSubKey(subKey))
                {
                    key.SetValue("Port", 55752, RegistryValueKind.DWord);
                    key.SetValue("Names", new[] { "a", "b" }, RegistryValueKind.MultiString);
                    key.SetValue("ExternalApiKey", "secret");
                    using (var hidden = key.CreateSubKey("Protected"))
                    {
                        hidden.SetValue("Inner", "hidden");
                    }
                }

                var service = TestHost.Resolve<IRegistryReadService>();
                Assert.True(service.TryReadTelvonexCameraStationRegistry(new[] { "protected" }, new[] { "externalapikey" }, out var content));

                Assert.Contains("    Port    DWord    55752", content);
                Assert.Contains("    Names    MultiString    a, b", content);
                Assert.DoesNotContain("secret", content);
                Assert.DoesNotContain("hidden", content);
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(created, false);
            }
        }

        [Fact]
        public void DIAG_6_ServiceStatusMapsToTheStateOfTheSameName()
        {
            var convert = typeof(ServiceHelper).GetMethod("ConvertServiceControllerStatus", BindingFlags.NonPublic | BindingFlags.Static);
            foreach (ServiceControllerStatus status in Enum.GetValues(typeof(ServiceControllerStatus)))
            {
                Assert.Equal(status.ToString(), convert.Invoke(null, new object[] { status }).ToString());
            }

            Assert.Equal(ServiceState.Unknown, convert.Invoke(null, new object[] { (ServiceControllerStatus)99 }));
        }

        [Fact]
        public void DIAG_7_MachineFactsAreRead()
        {
            var information = TestHost.Resolve<ISystemInformationService>();
            Assert.Equal(Environment.MachineName, information.MachineName);
            Assert.Equal((uint)Environment.ProcessorCount, SystemInformation.NumberOfLogicalProcessors);
            Assert.False(string.IsNullOrEmpty(Identification.MachineIdentifier));

            var variables = TestHost.Resolve<IEnvironmentVariableService>();
            var name = "DIAG7_" + Guid.NewGuid().ToString("N");
            variables.SetEnvironmentVariable(name, "seven", EnvironmentVariableTarget.Process);
            Assert.True(variables.TryGetEnvironmentVariable(name, EnvironmentVariableTarget.Process, out var value));
            Assert.Equal("seven", value);
            variables.UnsetEnvironmentVariable(name, EnvironmentVariableTarget.Process);
            Assert.False(variables.TryGetEnvironmentVariable(name, EnvironmentVariableTarget.Process, out _));
        }

        [Theory]
        [InlineData(null, null)]
        [InlineData(461808, "4.7.2 (release 461808")]
        [InlineData(528039, "4.7.2 (release 528039")]
        [InlineData(533320, "4.8.1 or later (release 533320")]
        [InlineData(1000, null)]
        public void DIAG_7_DotNetVersionFollowsTheReleaseKey(int? release, string expectedStart)
        {
            const string keyName = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full";
            lock (DotNetKeyLock)
            {
                var created = FirstMissingKey(keyName);
                try
                {
                    if (release != null)
                    {
                        using var key = Registry.LocalMachine.CreateSubKey(keyName);
                        key.SetValue("Release", release.Value, RegistryValueKind.DWord);
                    }

                    var version = TestHost.Resolve<IDotNetVersion>().GetInstalledVersion();
                    if (expectedStart == null)
                    {
                        Assert.Equal(Environment.Version.ToString(), version);
                    }
                    else
                    {
                        Assert.StartsWith(expectedStart, version);
                    }
                }
                finally
                {
                    if (created != null)
                    {
                        Registry.LocalMachine.DeleteSubKeyTree(created, false);
                    }
                    else
                    {
                        using var key = Registry.LocalMachine.OpenSubKey(keyName, true);
                        key.DeleteValue("Release", false);
                    }
                }
            }
        }

        [Theory]
        [InlineData("Name = 'it''s'", "SELECT a FROM t WHERE Name = 'it\\'\\'s'")]
        [InlineData("IDProcess = '42'", "SELECT a FROM t WHERE IDProcess = '42'")]
        [InlineData(null, "SELECT a FROM t")]
        public void DIAG_7_WmiSearchStringsEscapeQuotesOnce(string where, string expected)
        {
            Assert.Equal(expected, SystemInformation.GetSearchString("t", "a", where));
        }

        [Fact]
        public void DIAG_8_OnlyTheFirstInstanceIsSingle()
        {
            var identifier = "Diag8-" + Guid.NewGuid().ToString("N");
            using var first = new SingleApplicationInstance(identifier);
            using var second = new SingleApplicationInstance(identifier);

            Assert.True(first.IsSingleInstance);
            Assert.False(second.IsSingleInstance);
        }

        [Fact]
        public void DIAG_9_DebugLogFileIsConfiguredAndWritten()
        {
            HostSettings.EnsureRegistered();
            var logsPath = Path.Combine(Path.GetTempPath(), "CA.Core.Tests", "Diag9-" + Guid.NewGuid().ToString("N"));

            DebugLogStartup.ActivateLogging(logsPath);
            Log.Info("DIAG-9 info line");
            Log.Debug("DIAG-9 debug line");

            Assert.False(new DebugLogStartup().DebugLogConfiguration.IsUsingCustomFile());
            string text;
            using (var stream = new FileStream(Path.Combine(logsPath, "Debug.log"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream))
            {
                text = reader.ReadToEnd();
            }

            Assert.Contains("INFO", text);
            Assert.Contains("DIAG-9 info line", text);
            // The start-up lowers the template's threshold to INFO.
            Assert.DoesNotContain("DIAG-9 debug line", text);
            Assert.Throws<InvalidOperationException>(() => DebugLogStartup.ActivateLogging(logsPath));
        }

        [Fact]
        public async Task DIAG_10_StrategyEscalatesOnEachFailure()
        {
            var failing = new FakeMonitor();
            var healthy = new FakeMonitor { Status = MonitorStatus.Ok };
            var repairs = 0;
            var timeSource = new RecordingTimeSource();
            var strategy = new DefaultConnectionStrategy(timeSource, new DefaultConnectionStrategyParameters(
                new[] { failing, healthy },
                ct => { repairs++; return Task.CompletedTask; },
                restartMinDelay: TimeSpan.FromMinutes(1),
                restartMaxDelay: TimeSpan.FromMinutes(2)));

            async Task<(int, int)> AttemptAsync()
            {
                failing.Status = MonitorStatus.Error;
                failing.Refreshes = healthy.Refreshes = 0;
                await strategy.WaitUntilReadyAsync(TimeSpan.FromSeconds(10), CancellationToken.None);
                Assert.Equal(MonitorStatus.Ok, failing.Status);
                return (failing.Refreshes, healthy.Refreshes);
            }

            Assert.Equal((0, 0), await AttemptAsync()); // first connection: only waits
            strategy.ReportStartFailure();
            Assert.Equal((1, 0), await AttemptAsync()); // retry: monitors in error
            strategy.ReportStartFailure();
            Assert.Equal((1, 1), await AttemptAsync()); // refresh: all monitors
            strategy.ReportStartFailure();
            Assert.Equal((1, 1), await AttemptAsync()); // repair, then all monitors
            Assert.Equal(1, repairs);
            Assert.Empty(timeSource.Delays);
            strategy.ReportStartFailure();
            Assert.Equal((1, 1), await AttemptAsync()); // pause, then all monitors
            var delay = Assert.Single(timeSource.Delays);
            Assert.InRange(delay, TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(2));
            strategy.ReportStartFailure();
            await AttemptAsync();
            Assert.Equal(2, timeSource.Delays.Count); // stays at pause and refresh
            strategy.ReportStartOkay();
            Assert.Equal((1, 0), await AttemptAsync()); // back to retry
            Assert.Equal(1, repairs);
        }

        [Fact]
        public async Task DIAG_10_WaitEndsQuietlyOnTimeoutButThrowsOnCancel()
        {
            var stuck = new FakeMonitor { Recovers = false };
            var strategy = new DefaultConnectionStrategy(new RecordingTimeSource(), new DefaultConnectionStrategyParameters(new[] { stuck }));

            await strategy.WaitUntilReadyAsync(TimeSpan.FromMilliseconds(100), CancellationToken.None);
            Assert.Equal(MonitorStatus.Error, stuck.Status);

            using var cts = new CancellationTokenSource(TimeSpan.FromMilliseconds(100));
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => strategy.WaitUntilReadyAsync(TimeSpan.FromSeconds(30), cts.Token));
        }

        [Fact]
        public void DIAG_11_LocationServiceIsOneInstanceForTheProcess()
        {
            // GetUserGeoID (kernel32) and the console system menu are Windows-only: checked by reading.
            Assert.Same(TestHost.Resolve<ILocationService>(), TestHost.Resolve<ILocationService>());
        }

        private static readonly object DotNetKeyLock = new object();

        /// <summary>The outermost key of the path that does not exist yet (null if all do), to delete afterwards.</summary>
        private static string FirstMissingKey(string path)
        {
            var parts = path.Split('\\');
            for (var i = 1; i <= parts.Length; i++)
            {
                var prefix = string.Join("\\", parts.Take(i));
                using var key = Registry.LocalMachine.OpenSubKey(prefix);
                if (key == null)
                {
                    return prefix;
                }
            }

            return null;
        }

        internal static List<string> CaptureTrace(Action action)
        {
            var writer = new StringWriter();
            var listener = new TextWriterTraceListener(writer);
            Trace.Listeners.Add(listener);
            try
            {
                action();
            }
            finally
            {
                Trace.Listeners.Remove(listener);
            }

            lock (writer)
            {
                return writer.ToString().Split('\n').ToList();
            }
        }

        private sealed class LogProvider : IResourceLogProvider
        {
            public ManualResetEventSlim Asked { get; } = new ManualResetEventSlim();

            public IEnumerable<string> GetLogEntries()
            {
                Asked.Set();
                return new[] { "diag-2 entry", " " };
            }
        }

        private sealed class FakeNativeMethods : INativeMethods
        {
            public bool OpenFails { get; set; }

            public bool BackupFails { get; set; }

            public List<string> Calls { get; } = new List<string>();

            public IntPtr OpenEventLog(string serverName, string sourceLogName)
            {
                Calls.Add("open " + sourceLogName);
                return OpenFails ? IntPtr.Zero : new IntPtr(7);
            }

            public bool CloseEventLog(IntPtr eventLogHandle)
            {
                Calls.Add("close");
                return true;
            }

            public bool BackupEventLog(IntPtr eventLogHandle, string backupFile)
            {
                Calls.Add("backup " + backupFile);
                return !BackupFails;
            }
        }

        private sealed class FakeMonitor : IStatusMonitor
        {
            public event EventHandler<MonitorStatusChangedEventArgs> StatusChanged;

            public MonitorStatus Status { get; set; } = MonitorStatus.Error;

            public bool Recovers { get; set; } = true;

            public int Refreshes { get; set; }

            public void RequestRefresh()
            {
            }

            public Task<MonitorStatus> RefreshAsync(CancellationToken ct)
            {
                Refreshes++;
                return Task.FromResult(Status);
            }

            public async Task WaitForOkAsync(CancellationToken ct)
            {
                if (!Recovers)
                {
                    await Task.Delay(Timeout.Infinite, ct);
                }

                Status = MonitorStatus.Ok;
            }
        }

        private sealed class RecordingTimeSource : ITimeSource
        {
            public List<TimeSpan> Delays { get; } = new List<TimeSpan>();

            public TimeZoneInfo LocalTimeZoneInfo => TimeZoneInfo.Local;

            public DateTime Now => DateTime.Now;

            public DateTime UtcNow => DateTime.UtcNow;

            public Task DelayAsync(TimeSpan dueTime, CancellationToken ct)
            {
                Delays.Add(dueTime);
                return Task.CompletedTask;
            }
        }
    }
}
