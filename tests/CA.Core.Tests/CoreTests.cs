namespace CA.Core.Tests
{
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Net;

    using CA.Core.Common;
    using CA.Core.Extensions.System;
    using CA.Core.Extensions.System.Linq;
    using CA.Core.Extensions.System.Net;
    using CA.Core.Extensions.System.Threading;
    using CA.Core.Hysteresis;
    using CA.Core.Tests.Host;
    using CA.Core.Text;
    using CA.Core.Text.FormattingTools;

    using Xunit;

    public class CoreTests
    {
        private static readonly DateTime T0 = new DateTime(2024, 3, 1, 10, 0, 0);

        [Fact]
        public void CORE_1_ParsesAndComparesVersions()
        {
            Assert.True(new SoftwareVersion("1.10.0") > new SoftwareVersion("1.9.3"));
            Assert.Equal(new SoftwareVersion("1.02"), new SoftwareVersion("1.2"));
        }

        [Fact]
        public void CORE_2_MemoizesAFunction()
        {
            var calls = 0;
            var square = Cacheable.Create<int, int>(x => { calls++; return x * x; });

            Assert.Equal(9, square(3));
            Assert.Equal(9, square(3));
            Assert.Equal(16, square(4));
            Assert.Equal(2, calls);
        }

        [Fact]
        public void CORE_3_EditsAnImmutableObject()
        {
            var original = new Named("a", 1);

            Named edited = Mutable<Named>.EditOn(original).Set(n => n.Name, "b").Set(n => n.Count, 2);

            Assert.Equal("b", edited.Name);
            Assert.Equal(2, edited.Count);
        }

        [Fact]
        public void CORE_4_WritesInvariantText()
        {
            var date = new DateTime(2024, 3, 1);
            Assert.Equal("2024-03-01 1.5", Txt.I($"{date:d} {1.5}"));
            Assert.Equal("x=1.5", Format.Text("x={0}", 1.5));
            Assert.Equal("{no args}", Format.Text("{no args}"));
            Assert.Equal("1.5", StringFormat.InvariantCulture("{0}", 1.5));
            Assert.Equal(-12, NumberParsing.TryParseInt(" -12 "));
            Assert.Null(NumberParsing.TryParseInt("1,000"));
            Assert.Equal("a b c", LineBreaks.ReplaceWithSpaces("a\r\nb\nc"));
            Assert.Equal("abc", TextTruncater.Truncate("abcdef", 3));
        }

        [Fact]
        public void CORE_4_FormatsListsAndValuesInvariantUnderAnyCulture()
        {
            var culture = CultureInfo.CurrentCulture;
            try
            {
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                Assert.Equal("(1.5,2)", Format.List(new object[] { 1.5, 2 }));
                Assert.Equal("{1.5}", Format.Values(1.5));
                Assert.Equal("{a=1.5,b=}", Format.NamedValues("a", 1.5, "b", null));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void CORE_5_WritesSizesAndRates()
        {
            Assert.Equal("1.50 KB", DataSizeToString.GetByteSizeText(1536L));
            Assert.Equal("1023 B", DataSizeToString.GetByteSizeText(1023UL));
            Assert.Equal("1.50 Mbit/s", DataRateToString.GetBitrateText(1_500_000L));
            Assert.Equal("2.00 MB/s", DataRateToString.GetByteRateText(2 * DataSize.Megabyte));
        }

        [Theory]
        [InlineData(-1_500_000L, "-1.50 Mbit/s")]
        [InlineData(-999L, "-999 bit/s")]
        public void CORE_5_NegativeBitrateKeepsItsSign(long rate, string expected)
        {
            Assert.Equal(expected, DataRateToString.GetBitrateText(rate));
        }

        [Fact]
        public void CORE_5_SmallestIntSizeIsNotSignExtended()
        {
            Assert.Equal("-2.00 GB", DataSizeToString.GetByteSizeText(int.MinValue));
        }

        [Fact]
        public void CORE_6_BuildsDeviceLinksAndNames()
        {
            Assert.Equal("https://10.0.0.1:8443/operator/basic.shtml", HyperlinkFormat.VapixLinkAddress("10.0.0.1", 8443, true));
            Assert.Equal("10.0.0.1", HyperlinkFormat.LinkName("10.0.0.1", 80));
            Assert.Equal("10.0.0.1:8080", HyperlinkFormat.LinkName("10.0.0.1", 8080));
            Assert.Equal("http://cam.local:8080/", HyperlinkFormat.LinkName("http://cam.local/", 8080));
            Assert.Equal("rtsp://cam.local:554/media", HyperlinkFormat.MediaUriDeviceLinkAddress("rtsp://cam.local/media", -1));
            Assert.Equal("http://cam.local/", HyperLinkFormat.LinkName("http://cam.local/", 8080));
            Assert.Equal("https://cam.local/operator/basic.shtml", SecureAddressLinkFormat.LinkAddress("cam.local"));
            Assert.Equal("cam.local:443", SecureAddressLinkFormat.LinkName("cam.local", 443));
        }

        [Fact]
        public void CORE_7_ProtectsAStringForTheCurrentUser()
        {
            var protectedText = ProtectString.Encrypt("secret text");

            Assert.NotEqual("secret text", protectedText);
            Assert.Equal("secret text", ProtectString.Decrypt(protectedText));
        }

        [Fact]
        public void CORE_8_MergesOccurrencesWithHysteresis()
        {
            var builder = TestHost.Resolve<IIntervalBuilder>();

            Assert.Null(builder.GetPreviousInterval(T0));
            Assert.Null(builder.GetPreviousInterval(T0.AddSeconds(0.5)));
            Assert.Null(builder.GetPreviousInterval(T0.AddSeconds(1.5)));
            var closed = builder.GetPreviousInterval(T0.AddSeconds(4));

            Assert.Equal(T0, closed.Start);
            Assert.Equal(T0.AddSeconds(1.5), closed.End);
            Assert.True(builder.IsInInterval(T0.AddSeconds(4.9)));
            Assert.False(builder.IsInInterval(T0.AddSeconds(5.1)));
        }

        [Fact]
        public void CORE_9_ConcurrentSetHoldsEachItemOnce()
        {
            var set = new CA.Core.Collections.ConcurrentSet<string>();
            Parallel.For(0, 100, i => set.TryAdd("item" + (i % 10)));

            Assert.Equal(10, set.Count);
            Assert.False(set.TryAdd("item3"));
            Assert.True(set.TryRemove("item3"));
            Assert.False(set.Contains("item3"));
            Assert.Equal(9, set.Count());
        }

        [Fact]
        public void CORE_10_CreatesNameBasedGuidsAndBacksOff()
        {
            var guids = TestHost.Resolve<IGuidHelpers>();
            Assert.Equal(new Guid("5557cd36-6b67-38ac-83fe-825f5905fc15"), guids.CreateType3Guid("abc"));
            Assert.Equal(guids.CreateType3Guid("abc"), guids.CreateType3Guid("a", "bc"));

            var backOff = TestHost.Resolve<ExponentialBackOffCoolDownPeriodProviderHandler>()(TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(5));
            var periods = new List<double>();
            for (var i = 0; i < 5; i++)
            {
                backOff.IncrementPeriod();
                periods.Add(backOff.CurrentCooldownPeriod.TotalSeconds);
            }

            Assert.Equal(new double[] { 1, 2, 4, 5, 5 }, periods);
            backOff.Reset();
            Assert.Equal(TimeSpan.FromSeconds(1), backOff.CurrentCooldownPeriod);
            Assert.NotNull(TestHost.Resolve<ManualExponentialBackOffCoolDownPeriodProviderHandler>()(TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(5)));
        }

        [Fact]
        public void CORE_11_PairsEventsWithRecordingsByOverlap()
        {
            var connector = NewConnector();
            var events = new[] { ("A", T0, T0.AddMinutes(5)), ("B", T0.AddHours(1), T0.AddHours(1).AddMinutes(2)) };
            var recordings = new[] { ("R1", T0, T0.AddMinutes(5)), ("R2", T0.AddHours(1), T0.AddHours(1).AddMinutes(2)), ("R3", T0.AddHours(3), T0.AddHours(3).AddMinutes(1)) };

            var pairs = connector.Connect(events, recordings, out var remainingEvents, out var remainingRecordings);

            Assert.Equal(new[] { "A-R1", "B-R2", "B-R3" }, pairs.Select(p => p.Item1.Item1 + "-" + p.Item2.Item1).OrderBy(s => s));
            Assert.Empty(remainingEvents);
            Assert.Empty(remainingRecordings);
        }

        [Fact]
        public void CORE_11_SecondConnectReturnsOnlyItsOwnPairs()
        {
            var connector = NewConnector();
            connector.Connect(new[] { ("A", T0, T0.AddMinutes(5)) }, new[] { ("R1", T0, T0.AddMinutes(5)) });

            var pairs = connector.Connect(new[] { ("C", T0.AddDays(1), T0.AddDays(1).AddMinutes(1)) }, new[] { ("R9", T0.AddDays(1), T0.AddDays(1).AddMinutes(1)) });

            Assert.Equal(new[] { "C-R9" }, pairs.Select(p => p.Item1.Item1 + "-" + p.Item2.Item1));
        }

        [Fact]
        public void CORE_11_FillsAGapInAnEventWithAnotherRecording()
        {
            var events = new[] { ("A", T0, T0.AddMinutes(10)) };
            var recordings = new[] { ("R1", T0, T0.AddMinutes(7)), ("R2", T0.AddMinutes(7), T0.AddMinutes(10)) };

            var pairs = NewConnector().Connect(events, recordings);

            Assert.Equal(new[] { "A-R1", "A-R2" }, pairs.Select(p => p.Item1.Item1 + "-" + p.Item2.Item1).OrderBy(s => s));
        }

        [Fact]
        public async Task CORE_12_RunsTaskHelpers()
        {
            var failed = Task.FromException<int>(new InvalidOperationException());
            var canceled = Task.FromCanceled<int>(new CancellationToken(true));

            Assert.Equal(new[] { 1, 3 }, await TaskEx2.WhenSome(Task.FromResult(1), failed, Task.FromResult(3)));
            Assert.Equal(new Task[] { failed }, await TaskEx2.WhenSomeFailed(Task.FromResult(1), failed, canceled));
            Assert.Equal(new Task[] { canceled }, await TaskEx2.WhenSomeCanceled(Task.FromResult(1), failed, canceled));
            Assert.Equal(new[] { 2, 4, 6 }, await TaskEx2.Parallel(new[] { 1, 2, 3 }, x => Task.FromResult(x * 2), 2));
            Assert.Equal(7, failed.ResultOrDefault(7));
            await Assert.ThrowsAsync<OperationCanceledException>(() => new TaskCompletionSource<int>().Task.WithCancellation(new CancellationToken(true)));
            await Assert.ThrowsAsync<ArgumentNullException>(() => TaskEx2.WhenSome((IEnumerable<Task>)null));
        }

        [Fact]
        public async Task CORE_12_WhenSomeStartsALazySequenceOnce()
        {
            var started = 0;
            var tasks = Enumerable.Range(1, 3).Select(i => { Interlocked.Increment(ref started); return Task.FromResult(i); });

            Assert.Equal(new[] { 1, 2, 3 }, await TaskEx2.WhenSome(tasks));
            Assert.Equal(3, started);
        }

        [Fact]
        public void CORE_13_RunsLinqStringEnumAndOtherHelpers()
        {
            Assert.Equal(5, new[] { 5 }.OnlyOrDefault());
            Assert.Equal(0, new[] { 5, 6 }.OnlyOrDefault());
            Assert.Equal(new[] { 1, 2 }, new[] { 1, 2, 3 }.SkipLast());
            Assert.True(new int[0].IsEmpty());
            Assert.True(new[] { "a", "B" }.Contains(s => s == "B"));
            Assert.Equal("xbx", "AbA".Replace("a", "x", StringComparison.OrdinalIgnoreCase));
            Assert.Equal("Installer", TelvonexProductType.Setup.GetDescription());
            Assert.Equal("2024-03-01 10:00:00.0000000", T0.ToDetailedString());
            Assert.True(Guid.Empty.IsEmpty());
            Assert.Equal("cam.local:8080", new DnsEndPoint("cam.local", 8080).ToAddressAndPort());
            Assert.Equal(new[] { 2, 2, 1 }, Enumerable.Range(1, 5).Batch(2).Select(b => b.Count()));
            Assert.Equal("Shown 7", new Shown().GetDebuggerDisplayString());
            Assert.Equal(TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(3).Min(TimeSpan.FromSeconds(1)));

            var rwLock = new ReaderWriterLockSlim();
            Assert.Equal(4, rwLock.Write(() => rwLock.Read(() => 4)));
        }

        [Fact]
        public void CORE_13_WriteUnderAReadLockReportsTheRecursion()
        {
            var rwLock = new ReaderWriterLockSlim();

            Assert.Throws<LockRecursionException>(() => rwLock.Read(() => rwLock.Write(() => 1)));
            Assert.False(rwLock.IsReadLockHeld);
        }

        [Fact]
        public async Task CORE_13_OldRemotingPacketOfExactlyOneFragmentRoundTrips()
        {
            var packet = Enumerable.Range(0, 1024 * 1024).Select(i => (byte)i).ToArray();
            var stream = new MemoryStream();

            await stream.WritePacketAsync(packet, CancellationToken.None);
            await stream.WritePacketAsync(new byte[] { 9 }, CancellationToken.None);
            stream.Position = 0;

            Assert.Equal(packet, await stream.ReadPacketAsync(CancellationToken.None));
            Assert.Equal(new byte[] { 9 }, await stream.ReadPacketAsync(CancellationToken.None));
        }

        [Fact]
        public void CORE_14_DescribesADuration()
        {
            var text = new TimeSpan(1, 2, 1, 5).ToDescription();

            Assert.Equal("1 day 2 hours 1 minute 5 seconds", text);
            Assert.Equal("-", TimeSpan.Zero.ToDescription());
        }

        [Theory]
        [InlineData(119.6, "2 minutes")]
        [InlineData(59.7, "1 minute")]
        [InlineData(3599.5, "1 hour")]
        public void CORE_14_RoundsTheWholeDurationBeforeSplitting(double seconds, string expected)
        {
            Assert.Equal(expected, TimeSpan.FromSeconds(seconds).ToDescription());
        }

        [Fact]
        public void CORE_15_FindsTimeZoneRulesOverlappingATime()
        {
            var start = new TimeZoneInfo.TransitionTime[]
            {
                TimeZoneInfo.TransitionTime.CreateFloatingDateRule(new DateTime(1, 1, 1, 2, 0, 0), 3, 5, DayOfWeek.Sunday),
                TimeZoneInfo.TransitionTime.CreateFloatingDateRule(new DateTime(1, 1, 1, 3, 0, 0), 10, 5, DayOfWeek.Sunday),
            };
            var early = TimeZoneInfo.AdjustmentRule.CreateAdjustmentRule(new DateTime(2000, 1, 1), new DateTime(2009, 12, 31), TimeSpan.FromHours(1), start[0], start[1]);
            var late = TimeZoneInfo.AdjustmentRule.CreateAdjustmentRule(new DateTime(2010, 1, 1), new DateTime(2030, 12, 31), TimeSpan.FromHours(1), start[0], start[1]);
            var zone = TimeZoneInfo.CreateCustomTimeZone("Test", TimeSpan.FromHours(1), "Test", "Test", "Test DST", new[] { early, late });

            var rules = zone.GetOverlappingAdjustmentRules(new DateTime(2015, 6, 1));

            Assert.Equal(new DateTime(2010, 1, 1), Assert.Single(rules).DateStart);
            Assert.Empty(zone.GetOverlappingAdjustmentRules(new DateTime(1999, 6, 1)));
        }

        [Fact]
        public void CORE_15_ARuleCoversTheWholeOfItsLastDay()
        {
            var start = TimeZoneInfo.TransitionTime.CreateFixedDateRule(new DateTime(1, 1, 1, 2, 0, 0), 3, 1);
            var end = TimeZoneInfo.TransitionTime.CreateFixedDateRule(new DateTime(1, 1, 1, 3, 0, 0), 10, 1);
            var rule = TimeZoneInfo.AdjustmentRule.CreateAdjustmentRule(new DateTime(2000, 1, 1), new DateTime(2000, 7, 15), TimeSpan.FromHours(1), start, end);
            var zone = TimeZoneInfo.CreateCustomTimeZone("Test", TimeSpan.FromHours(1), "Test", "Test", "Test DST", new[] { rule });

            Assert.Single(zone.GetOverlappingAdjustmentRules(new DateTime(2000, 7, 15, 12, 0, 0)));
            Assert.Empty(zone.GetOverlappingAdjustmentRules(new DateTime(2000, 7, 16)));
        }

        [Fact]
        public void CORE_16_HandsOptionalValuesBuildFlagAndProductNames()
        {
            Assert.Equal(5, default(With<int>).Or(5));
            Assert.Equal(3, ((With<int>)3).Or(5));
            Assert.NotEqual(default(With<int>), (With<int>)0);
#if DEBUG
            Assert.True(Build.IsDebug);
#else
            Assert.False(Build.IsDebug);
#endif
            Assert.Equal("Service Control", TelvonexProductType.ServiceControl.GetDescription());
            Assert.Equal(2, (int)TelvonexProductType.Client);
        }

        [Fact]
        public void SoftwareVersionsThatAreEqualHashAlike()
        {
            var versions = new HashSet<SoftwareVersion> { new SoftwareVersion("1.02-beta"), new SoftwareVersion("1.2-beta"), new SoftwareVersion("1.2") };

            Assert.Equal(2, versions.Count);
            Assert.True(new SoftwareVersion("1.2-beta") < new SoftwareVersion("1.2"));
        }

        private static EventRecordingConnector<(string, DateTime, DateTime), (string, DateTime, DateTime)> NewConnector() =>
            new EventRecordingConnector<(string, DateTime, DateTime), (string, DateTime, DateTime)>(
                e => e.Item2, e => e.Item3, r => r.Item2, r => r.Item3, r => 0);

        public class Named
        {
            public Named(string name, int count)
            {
                Name = name;
                Count = count;
            }

            public string Name { get; private set; }

            public int Count { get; private set; }
        }

        [DebuggerDisplay("Shown {Number}")]
        private class Shown
        {
            private int Number { get; } = 7;
        }
    }
}
