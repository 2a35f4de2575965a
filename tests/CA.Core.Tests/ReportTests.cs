namespace CA.Core.Tests
{
    using System.Threading;
    using System.Xml;

    using Autofac;

    using CA.Core.ApplicationSettings;
    using CA.Core.Certificates;
    using CA.Core.Common;
    using CA.Core.ConfigurationSheets;
    using CA.Core.ConfigurationSheets.XmlCreator;
    using CA.Core.ConfigurationSheets.XmlCreator.Private;
    using CA.Core.Metadata;
    using CA.Core.PolygonIntersection;
    using CA.Core.Qr.Private;
    using CA.Core.SystemReport;
    using CA.Core.SystemReport.Plugins.Private;
    using CA.Core.Telemetering;
    using CA.Core.Tests.Host;

    using Telvonex.SystemReport;

    using Xunit;

    using Color = System.Drawing.Color;

    [Collection("server certificate folder")] // REPORT-1 seeds and removes server.crt in the folder CERT-3 writes and reads
    public sealed class ReportTests : IDisposable
    {
        private readonly string report = Directory.CreateDirectory(
            Path.Combine(Path.GetTempPath(), "ca-report-" + Guid.NewGuid().ToString("N"))).FullName;

        private readonly List<string> seeded = new List<string>();

        public void Dispose()
        {
            seeded.ForEach(File.Delete);
            Directory.Delete(report, true);
        }

        private void Seed(string folder, string name)
        {
            Directory.CreateDirectory(folder);
            var path = Path.Combine(folder, name);
            File.WriteAllText(path, name);
            seeded.Add(path);
        }

        [Fact]
        public async Task REPORT_1_PluginsCopyLogsCertificatesAndSettingsIntoTheReport()
        {
            HostSettings.EnsureRegistered();
            var locations = TestHost.Resolve<ILocations>();
            var certificates = TestHost.Resolve<ICertificateLocations>();
            var tag = Guid.NewGuid().ToString("N");
            Seed(locations.ClientLogsFolderPathCurrentVersion, tag + ".log");
            Seed(locations.ClientLogsFolderPathCurrentVersion, tag + ".txt");
            Seed(locations.InstallationLogFolderPathCurrentVersion, tag + ".log.2");
            Seed(locations.ClientSettingsFolderPathCurrentVersion, tag + ".xml");
            var serverCertificate = certificates.ServerCertificateFile;
            var ownsCertificate = !File.Exists(serverCertificate);
            if (ownsCertificate)
            {
                Seed(Path.GetDirectoryName(serverCertificate), Path.GetFileName(serverCertificate));
            }

            var plugins = TestHost.Resolve<IEnumerable<ISystemReportPlugin>>().ToList();
            foreach (var plugin in plugins)
            {
                await plugin.AddToReportAsync(new ReportParameters(report), CancellationToken.None);
            }

            Assert.Contains(plugins, p => p.GetType().Name == "CertificateFilesPlugin");
            Assert.True(File.Exists(Path.Combine(report, "registry.txt")));
            Assert.True(File.Exists(Path.Combine(report, tag + ".log")));
            Assert.False(File.Exists(Path.Combine(report, tag + ".txt")));
            Assert.True(File.Exists(Path.Combine(report, "Installation", tag + ".log.2")));
            Assert.True(File.Exists(Path.Combine(report, "ClientSettings", tag + ".xml")));
            Assert.True(File.Exists(Path.Combine(report, "Certificates", Path.GetFileName(serverCertificate))));
            if (ownsCertificate && !File.Exists(certificates.CertificateAuthorityFile))
            {
                // A missing certificate is skipped; the other is still copied.
                Assert.False(File.Exists(Path.Combine(report, "Certificates", Path.GetFileName(certificates.CertificateAuthorityFile))));
            }
        }

        [Fact]
        public void REPORT_3_SheetXmlIsRenderedToHtmlWithItsScriptsAndStyles()
        {
            var sheet = new Sheet(s =>
            {
                HeadXmlCreator.Generate(s, "Configuration", "Client");
                ModuleXmlCreator.Generate(s);
                var general = s.AddSection("General");
                general.AddSetting("Program version", "5.12");
                general.AddSetting("Nothing", null);
                general.AddSettings("Cameras", new[] { "A", "B" });
            });

            var xml = sheet.GenerateXmlAsync().Result;
            var html = sheet.ConvertToHtml(xml);

            Assert.Contains("<Values>", xml);
            Assert.NotEmpty(SectionValue(xml, "/Document/Modules/Setting/Name"));
            Assert.StartsWith("<!DOCTYPE html>", html);
            Assert.DoesNotContain("<?xml", html);
            Assert.Contains("<br>", html);
            Assert.Contains("<h1>Configuration</h1>", html);
            Assert.Matches("<td>Program version</td>\\s*<td>5.12</td>", html);
            Assert.Matches("<td>Nothing</td>\\s*<td>\\s*</td>", html);
            Assert.Matches("<head>\\s*<style>[^<]*border-collapse", html);
            Assert.Contains("jQuery v3.1.1", html);
            Assert.Contains("$.fn.tablesorter", html);
            Assert.EndsWith("</script></html>", html.TrimEnd());
        }

        [Fact]
        public void REPORT_4_QrCodeBitmapHasQuietZoneAndFinderPattern()
        {
            using var bitmap = QrCodeBitmap.Create(new Uri("http://127.0.0.1/"), 10, Color.Black, Color.White, true);

            Assert.Equal(bitmap.Width, bitmap.Height);
            Assert.Equal(0, (bitmap.Width / 10 - 8 - 21) % 4);
            Assert.Equal(Color.White.ToArgb(), bitmap.GetPixel(5, 5).ToArgb());
            Assert.Equal(Color.Black.ToArgb(), bitmap.GetPixel(45, 45).ToArgb());
            Assert.Equal(Color.White.ToArgb(), bitmap.GetPixel(55, 55).ToArgb());
        }

        [Fact]
        public void REPORT_5_ClipboardServiceIsHandedOut()
        {
            Assert.IsType<ClipboardService>(TestHost.Resolve<IClipboardService>());
        }

        [Theory]
        [InlineData(0, 0, true)]
        [InlineData(1.5, 1.5, true)]
        [InlineData(2, 0, false)]
        [InlineData(5, 5, false)]
        public void REPORT_6_PolygonsIntersect(double dx, double dy, bool expected)
        {
            var clipper = TestHost.Resolve<IPolygonClipper>();

            Assert.Equal(expected, clipper.AreIntersecting(Square(0, 0, 2), Square(dx, dy, 2)));
        }

        [Theory]
        [InlineData(2, 4)]
        [InlineData(0.001, 0.000001)]
        [InlineData(-3, 9)]
        public void PolygonAreaIsInTheUnitsOfItsPoints(double side, double area)
        {
            var clipper = TestHost.Resolve<IPolygonClipper>();

            Assert.Equal(area, clipper.GetArea(Square(0, 0, side)), 9);
        }

        [Theory]
        [InlineData("server.log", true)]
        [InlineData("server.log.12", true)]
        [InlineData("state.json", true)]
        [InlineData("server.log.old", false)]
        [InlineData("a.logger.txt", false)]
        public void LogOrJsonFileRegexMatchesWholeNames(string name, bool expected)
        {
            Assert.Equal(expected, SystemReportConstants.LogOrJsonFileRegex.IsMatch(name));
        }

        [Fact]
        public void TelemetrySectionIsBuiltByTheContainer()
        {
            var builder = new ContainerBuilder();
            builder.RegisterType<TelemetryXmlCreator>().As<ITelemetryXmlCreator>();
            builder.RegisterInstance<ITelemetryRegistryIO>(new TelemetryRegistry());
            using var container = builder.Build();
            var sheet = new Sheet(s => container.Resolve<ITelemetryXmlCreator>().Generate(s));

            var xml = sheet.GenerateXmlAsync().Result;

            Assert.Contains("<Name>Telemetry.MayShareAnonymousData</Name>", xml);
            Assert.Contains("<Value>True</Value>", xml);
            Assert.DoesNotContain("Telemetry.UserId", xml);
        }

        [Fact]
        public void SheetRejectsNullElementsAndStripsInvalidCharacters()
        {
            Assert.Throws<ArgumentNullException>(() => new Sheet(s => s.AddSection("S").AddElement("E", null)).GenerateXmlAsync().GetAwaiter().GetResult());

            var xml = new Sheet(s => s.AddSection("S").AddSetting("N", "a\u0001b")).GenerateXmlAsync().Result;

            Assert.Contains("<Value>ab</Value>", xml);
        }

        internal static string SectionValue(string xml, string path)
        {
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            return doc.SelectSingleNode(path).InnerText;
        }

        private static Polygon Square(double x, double y, double side) =>
            new Polygon(new List<Point> { new Point(x, y), new Point(x + side, y), new Point(x + side, y + side), new Point(x, y + side) });

        internal sealed class Sheet : ConfigurationSheet
        {
            private readonly Action<ConfigurationSheet> content;

            public Sheet(Action<ConfigurationSheet> content) => this.content = content;

            protected override string XslTemplate => @"<xsl:stylesheet version=""1.0"" xmlns:xsl=""http://www.w3.org/1999/XSL/Transform"">
  <xsl:output method=""html"" />
  <xsl:template match=""/Document"">
    <html><head></head><body>
      <h1><xsl:value-of select=""Head/Title"" /></h1><br />
      <xsl:for-each select=""*[Setting]""><table>
        <xsl:for-each select=""Setting""><tr><td><xsl:value-of select=""Name"" /></td><td><xsl:value-of select=""Value"" /></td></tr></xsl:for-each>
      </table></xsl:for-each>
    </body></html>
  </xsl:template>
</xsl:stylesheet>";

            protected override Task AddContentAsync()
            {
                content(this);
                return Task.CompletedTask;
            }
        }

        private sealed class TelemetryRegistry : ITelemetryRegistryIO
        {
            public bool GetBooleanValue(string valueName, bool defaultValue = false) => defaultValue;
            public IReadOnlyCollection<string> GetPersistentValueNames(TelvonexProductType productType) => Array.Empty<string>();
            public string GetUserId() => "user";
            public int? GetUserIdGeneration() => null;
            public string GetTrialUserId() => null;
            public int? GetChangeCountTrialUserId() => null;
            public int? GetChangeCountHardwareHashes() => null;
            public string[] GetHardwareHashes() => Array.Empty<string>();
            public bool GetTelemetryEnabled() => true;
            public void SetValue(string valueName, bool value) { }
            public void SetUserId(string value) { }
            public void SetUserIdGeneration(int value) { }
            public void SetTrialUserId(string value) { }
            public void SetChangeCountTrialUserId(int value) { }
            public void SetChangeCountHardwareHashes(int value) { }
            public void SetHardwareHashes(IEnumerable<string> values) { }
            public void SetTelemetryEnabled(bool value) { }
        }
    }

    [CollectionDefinition("REPORT process proxy setting", DisableParallelization = true)]
    public sealed class ReportProxySettingCollection
    {
    }

    [Collection("REPORT process proxy setting")]
    public sealed class ReportProxyTests
    {
        [Theory]
        [InlineData("http://127.0.0.1:3128", "http://127.0.0.1:3128/")]
        [InlineData(null, "None")]
        public void REPORT_2_ProxySectionReportsTheSystemProxy(string httpProxy, string expected)
        {
            var names = new[] { "http_proxy", "HTTP_PROXY", "no_proxy", "NO_PROXY" };
            var saved = names.ToDictionary(n => n, Environment.GetEnvironmentVariable);
            Array.ForEach(names, n => Environment.SetEnvironmentVariable(n, null));
            Environment.SetEnvironmentVariable("http_proxy", httpProxy);
            try
            {
                var xml = new ReportTests.Sheet(s => ProxySettingsXmlCreator.Generate(s)).GenerateXmlAsync().Result;

                Assert.Equal("Internet options proxy", ReportTests.SectionValue(xml, "/Document/ProxySettings/Setting/Name"));
                Assert.Equal(expected, ReportTests.SectionValue(xml, "/Document/ProxySettings/Setting/Value"));
            }
            finally
            {
                Array.ForEach(names, n => Environment.SetEnvironmentVariable(n, saved[n]));
            }
        }
    }
}
