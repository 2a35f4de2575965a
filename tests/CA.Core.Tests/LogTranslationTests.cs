namespace CA.Core.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;

    using CA.Core.LogTranslation;
    using CA.Core.LogTranslation.Private;
    using CA.Core.Tests.Host;

    using WindowsClientApi.Common.AlarmHandling;
    using WindowsClientApi.Common.DetailedLogHandling;
    using WindowsClientApi.Common.LogHandling.Dtos;

    using Xunit;

    public class LogTranslationTests
    {
        private static string Describe(DetailedLogType type, params (LogKey Key, string Value)[] values)
        {
            using (new LanguageScope(CultureInfo.InvariantCulture))
            {
                return TestHost.Resolve<ILogTranslator>().ToDescription(values.ToDictionary(v => v.Key, v => v.Value), type);
            }
        }

        [Fact]
        public void LOG_1_TranslatesDetailedLogEntriesAndSearchesLogTypes()
        {
            Assert.Equal("Camera added: Cam 1.", Describe(DetailedLogType.CameraAdded, (LogKey.CameraName, "Cam 1")));
            Assert.Equal("Restart device finished for device Store (10.0.0.5).",
                Describe(DetailedLogType.RestartDeviceFinished, (LogKey.DeviceAddress, "10.0.0.5"), (LogKey.DeviceKeysStore, "Store")));

            var translator = TestHost.Resolve<ILogTranslator>();
            Assert.Contains(DetailedLogType.CameraAdded, translator.FindDetailedLogTypes("CAMERA ADDED"));
            Assert.Equal(new[] { LogCategoryType.Error }, translator.FindCategory("err"));
        }

        [Fact]
        public void LOG_2_TranslatesAlarmCategoriesDescriptionsAndMessages()
        {
            var translator = TestHost.Resolve<IAlarmTranslator>();
            var keys = new Dictionary<LogKey, string> { { LogKey.MotionDeviceName, "Door" } };

            Assert.Equal("Motion detection: Door", translator.ToCategory(AlarmType.MotionDetected, "title", keys));
            Assert.Equal("System alarm", translator.ToCategory(AlarmType.StorageProblems, "title", keys));
            Assert.Equal("Fired", translator.ToDescription(AlarmType.AlarmActionFired, "Fired", keys));
            Assert.Equal("Action failing in rule Night: Mail.", AlarmMessageTranslator.Translate(AlarmType.ActionFailingRule, null,
                key => key == AlarmKey.ActionRule ? "Night" : "Mail"));
        }

        [Fact]
        public void LOG_3_ShowsAnInputChangeThroughTheHostsKeyTranslators()
        {
            var keys = new Dictionary<LogKey, string> { { LogKey.InputChangedTitle, "1" }, { LogKey.InputChangedState, "1" } };
            using (new LanguageScope(CultureInfo.InvariantCulture))
            {
                Assert.Equal("Input changed: Door (Open)", TestHost.Resolve<IAlarmTranslator>().ToDescription(AlarmType.InputChanged, null, keys));
                keys[LogKey.InputChangedState] = "2";
                Assert.Equal("Input changed: Door (2)", TestHost.Resolve<IAlarmTranslator>().ToDescription(AlarmType.InputChanged, null, keys));
                Assert.Contains(AlarmType.InputChanged, TestHost.Resolve<ILogTranslator>().FindAlarmTypes("INPUT CHANGED"));
            }
        }

        [Fact]
        public void UpdateServiceScheduleShowsBothDaysAsDayNames()
        {
            Assert.Equal("Update service schedule modified: from Sunday to Monday.",
                Describe(DetailedLogType.UpdateServiceScheduleUpdated, (LogKey.OldScheduleDay, "0"), (LogKey.NewScheduleDay, "1")));
        }

        [Theory]
        [InlineData(null, "Job pending: -.")]
        [InlineData("x", "Job pending: Unknown.")]
        [InlineData("7", "Job pending: Unknown.")]
        public void JobEntryShowsDashForMissingAndUnknownForUntranslatableJobType(string jobType, string expected)
        {
            Assert.Equal(expected, Describe(DetailedLogType.JobPending, (LogKey.JobType, jobType)));
        }

        [Fact]
        public void UnknownTypesGiveUnknownTextOrThrowForCategory()
        {
            Assert.Equal("Unknown", Describe((DetailedLogType)100000));
            Assert.Equal("Unknown", TestHost.Resolve<IAlarmTranslator>().ToDescription(AlarmType.MotionDetected, "m", new Dictionary<LogKey, string>()));
            Assert.Equal("Unknown", AlarmMessageTranslator.Translate((AlarmType)100000, "m", key => "x"));
            Assert.Throws<System.ArgumentOutOfRangeException>(() => TestHost.Resolve<ILogTranslator>().ToCategory((LogCategoryType)100000));
        }

        [Fact]
        public void SearchDoesNotMatchPlaceholders()
        {
            Assert.Empty(TestHost.Resolve<ILogTranslator>().FindDetailedLogTypes("{0}"));
        }

        [Fact]
        public void ShutdownMessagesNameTheHostProduct()
        {
            // AlarmMessageTranslator resolves the product information from the container the host built.
            TestHost.Resolve<ApplicationSettings.IProductInformation>();
            Assert.Equal("The TELVONEX Camera Station server shut down unexpectedly.",
                AlarmMessageTranslator.Translate(AlarmType.UnexpectedServerShutdown, null, key => null));
            Assert.Equal("The TELVONEX Camera Station service shut down unexpectedly.",
                AlarmMessageTranslator.Translate(AlarmType.UnexpectedServiceShutdown, null, key => null));
        }
    }
}
