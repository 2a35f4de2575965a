namespace CA.Core.Tests
{
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;

    using CA.Core.Acap;
    using CA.Core.Acap.Private;
    using CA.Core.Firmware;
    using CA.Core.Nvr;
    using CA.Core.Nvr.Private;
    using CA.Core.ProductTypes;
    using CA.Core.Remoting;
    using CA.Core.Tests.Host;

    using ICSharpCode.SharpZipLib.GZip;
    using ICSharpCode.SharpZipLib.Tar;

    using Telvonex.Remoting.Common;
    using Telvonex.Remoting.Plugins;

    using WindowsClientApi.Common;
    using WindowsClientApi.DeviceHandling.Devices;

    using Xunit;

    /// <summary>Tests that set the process's proxy setting (http_proxy) run alone.</summary>
    [CollectionDefinition("http_proxy", DisableParallelization = true)]
    public class HttpProxyCollection
    {
    }

    [Collection("http_proxy")]
    public class PackageTests
    {
        private const string PackageConf =
            "PACKAGENAME=\"Video Motion Detection\"\nAPPNAME=\"vmd\"\nAPPTYPE=\"mipsisa32r2el\"\nAPPID=\"143440\"\n" +
            "APPMAJORVERSION=\"4\"\nAPPMINORVERSION=\"2\"\nAPPMICROVERSION=\"5\"\nHTTPCGIPATHS=\"cgi.txt\"\n";

        private const string Manifest =
            "{\"acapPackageConf\":{\"setup\":{\"appName\":\"vmd\",\"architecture\":\"aarch64\",\"friendlyName\":\"VMD\"," +
            "\"appId\":\"143440\",\"version\":\"4.3.3\"},\"configuration\":{\"httpConfig\":[{\"name\":\"vmd.cgi\"}]}}}";

        // The parser with the services the container gives it; the bundled-resource loader is not
        // used by these calls.
        private static IAcapFileParser Parser() =>
            new AcapFileParser(TestHost.Resolve<IFileReader>(), TestHost.Resolve<IPackageConfFileParser>(), null);

        private static byte[] Package(string entryName, string content, bool gzip)
        {
            var bytes = Encoding.UTF8.GetBytes(content);
            var output = new MemoryStream();
            var gzipStream = gzip ? new GZipOutputStream(output) { IsStreamOwner = false } : null;
            using (var tar = new TarOutputStream(gzipStream ?? (Stream)output, Encoding.UTF8) { IsStreamOwner = false })
            {
                var entry = TarEntry.CreateTarEntry(entryName);
                entry.Size = bytes.Length;
                tar.PutNextEntry(entry);
                tar.Write(bytes, 0, bytes.Length);
                tar.CloseEntry();
            }

            gzipStream?.Dispose();
            return output.ToArray();
        }

        [Fact]
        public void PKG_1_ParsesTarAndTarGzPackages()
        {
            var path = Path.GetTempFileName();
            try
            {
                File.WriteAllBytes(path, Package("package.conf", PackageConf, false));
                var fromConf = Parser().GetApplicationFileInfo(path);
                Assert.Equal(("vmd", "143440", "Video Motion Detection", new Version(4, 2, 5)), (fromConf.AppName, fromConf.ApplicationId, fromConf.PackageName, fromConf.ApplicationVersion));

                var fromManifest = Parser().GetApplicationFileInfo(Package("manifest.json", Manifest, true));
                Assert.Equal(("vmd", "aarch64", "143440", new Version(4, 3, 3), "vmd.cgi"), (fromManifest.AppName, fromManifest.AppType, fromManifest.ApplicationId, fromManifest.ApplicationVersion, fromManifest.HttpCgiPaths));

                Assert.True(TestHost.Resolve<IAcapFileParser>().TryGetBundledFileVersion(AcapType.VideoMotionDetection4, AcapArchitecture.ArmV7, out var bundled));
                Assert.Equal(new Version(4, 2, 5), bundled);
                Assert.False(TestHost.Resolve<IAcapFileParser>().TryGetBundledFileVersion(AcapType.LocalFile, AcapArchitecture.Any, out _));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Theory]
        [InlineData("{}")]
        [InlineData("{\"acapPackageConf\":{\"configuration\":{\"httpConfig\":[{\"name\":\"a.cgi\"}]}}}")]
        [InlineData("{\"acapPackageConf\":{\"setup\":{\"appName\":\"vmd\",\"architecture\":\"aarch64\",\"appId\":\"1\",\"version\":\"1.0\"}}}")]
        [InlineData("{\"acapPackageConf\":{\"setup\":{\"appName\":\"vmd\",\"architecture\":\"aarch64\",\"appId\":\"1\",\"version\":\"1.0\"},\"configuration\":{\"httpConfig\":[]}}}")]
        public void PKG_1_ManifestWithMissingSectionsIsAParseError(string manifest)
        {
            Assert.Throws<AcapFileParseException>(() => Parser().GetApplicationFileInfo(Package("manifest.json", manifest, false)));
        }

        [Fact]
        public void PKG_1_PackageWithoutDescriptionOrNotATarIsAParseError()
        {
            Assert.Throws<AcapFileParseException>(() => Parser().GetApplicationFileInfo(Package("other/package.conf", PackageConf, true)));
            Assert.Throws<AcapFileParseException>(() => Parser().GetApplicationFileInfo(Encoding.ASCII.GetBytes("not a package at all")));
        }

        [Fact]
        public void PKG_2_BuiltInCatalogue()
        {
            Assert.Equal("TELVONEX_Video_Motion_Detection_4_3-3_aarch64.eap", AcapInfoFactory.GetFileName(AcapType.VideoMotionDetection4, AcapArchitecture.Aarch64));
            Assert.Equal("8546", AcapInfoFactory.GetAcapId(AcapType.VideoMotionDetection2));
            Assert.True(AcapInfoFactory.AcapSupportsArchitecture(AcapType.VideoMotionDetection2, AcapArchitecture.Cris));
            Assert.False(AcapInfoFactory.AcapSupportsArchitecture(AcapType.VideoMotionDetection4, AcapArchitecture.Cris));
            Assert.False(AcapInfoFactory.AcapSupportsSdkVersion(AcapType.VideoMotionDetection4, new Version(2, 11)));
            Assert.False(AcapInfoFactory.TryGetFileName(AcapType.LocalFile, AcapArchitecture.Any, out _));
            Assert.ThrowsAny<Exception>(() => AcapInfoFactory.GetAcapId(AcapType.LocalFile));

            var vmd4 = ApplicationInfoFactory.GetApplicationInfo(ApplicationType.VideoMotionDetection4);
            Assert.Equal(("vmd", "143440", 3, new Version(2, 12)), (vmd4.Name, vmd4.ApplicationId, vmd4.FileInfos.Count, vmd4.MinimumEmbeddedDevelopmentVersion));
            Assert.False(ApplicationInfoFactory.IsAnyArchitecture(ApplicationType.VideoMotionDetection4));
        }

        [Fact]
        public async Task PKG_3_ReadsLatestPublishedVersionThroughTheProxy()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // The code's URL stays as written; Mono's default proxy (http_proxy) sends it to this machine.
            var previous = (Environment.GetEnvironmentVariable("http_proxy"), Environment.GetEnvironmentVariable("no_proxy"));
            Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
            Environment.SetEnvironmentVariable("no_proxy", "127.0.0.1,localhost");
            try
            {
                var server = ServeOnceAsync(listener, "4.3.3");
                var version = await PublishedAcapVersionService.GetLatestPublishedAcapVersionAsync(AcapType.VideoMotionDetection4, 10, CancellationToken.None);

                Assert.Equal(new Version(4, 3, 3), version);
                Assert.Contains("http://downloads.example/ftp/pub_soft/applications/acap/VMD4/latest/ver.txt", await server);
                Assert.Equal(new Version(0, 0), await PublishedAcapVersionService.GetLatestPublishedAcapVersionAsync(AcapType.Metadata, 10, CancellationToken.None));
            }
            finally
            {
                Environment.SetEnvironmentVariable("http_proxy", previous.Item1);
                Environment.SetEnvironmentVariable("no_proxy", previous.Item2);
                listener.Stop();
            }
        }

        private static async Task<string> ServeOnceAsync(TcpListener listener, string body)
        {
            using (var client = await listener.AcceptTcpClientAsync())
            using (var stream = client.GetStream())
            {
                var reader = new StreamReader(stream, Encoding.ASCII);
                var requestLine = await reader.ReadLineAsync();
                while (!string.IsNullOrEmpty(await reader.ReadLineAsync()))
                {
                }

                var response = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/plain\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n" + body);
                await stream.WriteAsync(response, 0, response.Length);
                return requestLine;
            }
        }

        // A firmware image: 0x200 bytes, the info block (magic, format major.minor, fields), a tail of
        // 24 bytes (hardware id + checksum). Fields are NUL-padded to their fixed length.
        private static byte[] Firmware(uint major, uint minor, params (int Skip, int Length, string Text)[] fields)
        {
            var image = new MemoryStream();
            image.Write(new byte[0x200], 0, 0x200);
            foreach (var value in new[] { 0xa931e6b3, major, minor })
            {
                image.Write(BitConverter.GetBytes(value), 0, 4);
            }

            foreach (var field in fields)
            {
                image.Write(new byte[field.Skip], 0, field.Skip);
                var text = new byte[field.Length];
                Encoding.ASCII.GetBytes(field.Text, 0, field.Text.Length, text, 0);
                image.Write(text, 0, text.Length);
            }

            var scanned = Encoding.ASCII.GetBytes("JFFSID=\"5.70.2\"\0TAIL1\0\0\0");
            image.Write(scanned, 0, scanned.Length);
            image.Write(new byte[16], 0, 16);
            return image.ToArray();
        }

        private static Task<FirmwareFileInfo> ReadFirmwareAsync(byte[] image) =>
            TestHost.Resolve<IFirmwareFileInfoReader>().GetFirmwareFileInfoAsync(new MemoryStream(image), CancellationToken.None);

        [Fact]
        public async Task PKG_4_ReadsFirmwareHeader()
        {
            var path = Path.GetTempFileName();
            try
            {
                File.WriteAllBytes(path, Firmware(2, 2, (24, 40, "A1B2:C3D4"), (0, 32, "5.60.1")));
                var info = await TestHost.Resolve<IFirmwareFileInfoReader>().GetFirmwareFileInfoAsync(path, CancellationToken.None);

                Assert.Equal("5.60.1", info.FirmwareVersion.ToString());
                Assert.Equal(new[] { new HardwareId("A1B2"), new HardwareId("C3D4") }, info.HardwareIds);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public async Task PKG_4_EmptyExtendedIdAndNoReleaseFallBackToTheScan()
        {
            // Format 1.3: 32 bytes skipped, 8-byte id, 32-byte extended id (empty), 32-byte release.
            var info = await ReadFirmwareAsync(Firmware(1, 3, (32, 8, "Q1W2"), (0, 32, ""), (0, 32, "no release")));
            Assert.Equal(new[] { new HardwareId("Q1W2") }, info.HardwareIds);
            Assert.Equal("5.70.2", info.FirmwareVersion.ToString());

            // No initialized info block (the image shifted by 4 bytes): version from the JFFSID scan,
            // id from the file tail.
            var scanned = await ReadFirmwareAsync(Firmware(7, 0).Skip(4).ToArray());
            Assert.Equal(("5.70.2", "TAIL1"), (scanned.FirmwareVersion.ToString(), scanned.HardwareIds.Single().ToString()));

            // A numeric version after a non-numeric one in the same chunk wins.
            var twoValues = new byte[0x300].Concat(Encoding.ASCII.GetBytes("JFFSID=\"beta\"\0JFFSID=\"5.71.0\"\0TAIL1\0\0\0")).Concat(new byte[16]).ToArray();
            Assert.Equal("5.71.0", (await ReadFirmwareAsync(twoValues)).FirmwareVersion.ToString());
        }

        [Fact]
        public async Task PKG_4_ImageWithoutVersionIsUnrecognized()
        {
            await Assert.ThrowsAsync<UnrecognizedFormatException>(() => ReadFirmwareAsync(new byte[0x300]));
        }

        [Fact]
        public void PKG_5_ClassifiesFirmwareAndDeviceSupport()
        {
            Assert.True(FirmwareValidator.IsObsoleteFirmwareVersion("4.20", ProductType.Camera, "TELVONEX M1"));
            Assert.False(FirmwareValidator.IsObsoleteFirmwareVersion("4.30", ProductType.Camera, "TELVONEX M1"));
            Assert.True(FirmwareValidator.IsObsoleteFirmwareVersion("5.10", ProductType.DoorStation, "TELVONEX A8105-E"));
            Assert.False(FirmwareValidator.IsObsoleteFirmwareVersion("1.20", ProductType.DoorController, "TELVONEX A1601"));
            Assert.True(FirmwareValidator.IsNewFirmwareNumbering(ProductType.Recorder));
            Assert.False(FirmwareValidator.IsNewFirmwareNumbering(ProductType.Encoder));
            Assert.ThrowsAny<Exception>(() => FirmwareValidator.IsNewFirmwareNumbering(ProductType.NotDefined));

            Assert.False(DeviceSupportValidator.IsSupported("TELVONEX T8705", "5.1.8.1", ProductType.Camera));
            Assert.True(DeviceSupportValidator.IsSupported("TELVONEX T8705", "5.1.8.2", DeviceProductType.NetworkVideoEncoder, true));
            Assert.False(DeviceSupportValidator.IsSupported("TELVONEX S3008", "1.0", ProductType.NetworkSwitch));

            Assert.True(new HardwareId("abc.1").IsPrimaryIdEqual(new HardwareId("ABC.2")));
            Assert.Equal("ABC", new HardwareId("ABC.2").GetPrimary().ToString());
        }

        private sealed class OemStrings : IModelAccess
        {
            private readonly string[] strings;

            public OemStrings(string[] strings) => this.strings = strings;

            public OemStringsContainer ReadOemString() => new OemStringsContainer(strings);
        }

        private sealed class Product : IDeviceAccess
        {
            public ComputerSystemProductInfo ReadDeviceInformation() => new ComputerSystemProductInfo("Board Maker", "SN-42", "Board 1");
        }

        // The service with the OEM strings and product values that WMI would give (WMI does not run here).
        private static INvrDetectionService Detect(params string[] oemStrings) =>
            new NvrDetectionService(new OemStrings(oemStrings), new Product(), TestHost.Resolve<INvrDecoder>());

        [Fact]
        public void PKG_6_DetectsTheNvrAndDecodesItsName()
        {
            var decoder = TestHost.Resolve<INvrDecoder>();
            Assert.Equal("QUI=", decoder.EncodeNvrString("AB"));
            Assert.Equal("plain text!", decoder.DecodeNvrString("plain text!"));

            var nvr = Detect(null, "8[Telvonex Communications]", "9[Recorder S11]", "12[" + decoder.EncodeNvrString("S1116 Rack") + "]");
            Assert.Equal((true, "S1116 Rack", "Recorder S11", "Telvonex Communications", "SN-42"), (nvr.IsTelvonexNvr, nvr.Model, nvr.Name, nvr.Vendor, nvr.Serial));
        }

        [Fact]
        public void PKG_6_LongerTagsAreNotReadAsTheVendorTag()
        {
            var other = Detect("18[Telvonex Communications]", "8[Board Maker]", "19[x]", "112[eA==]");
            Assert.Equal((false, string.Empty, "Board 1", "Board Maker"), (other.IsTelvonexNvr, other.Model, other.Name, other.Vendor));

            var nvr = Detect("19[Other Name]", "8[Telvonex Communications]", "9[Recorder]");
            Assert.Equal(("Recorder", string.Empty), (nvr.Name, nvr.Model));
        }

        [Theory]
        [InlineData("Network Camera", ProductType.Camera)]
        [InlineData("PTZ Thermal Camera", ProductType.CameraPtz)]
        [InlineData("Bodyworn camera", ProductType.NotDefined)]
        [InlineData("Network door", ProductType.NotDefined)]
        [InlineData("", ProductType.NotDefined)]
        public void PKG_7_ProductTypeFromDescription(string description, ProductType expected)
        {
            Assert.Equal(expected, ProductTypeConverter.ToProductType(description));
        }

        private sealed class Results : IResults<int>
        {
            public int Posted;

            public long TaskChainLength => 3;

            public void Post(int result) => Posted = result;

            public Task WhenPostedAsync(CancellationToken ct = default) => Task.CompletedTask;
        }

        private sealed class ResultsConverter : IResultsDtoConverter
        {
            public readonly Results Results = new Results();
            public Type AskedType;

            public Type TryGetDtoType(Type originalType) => (AskedType = originalType) == typeof(IResults<int>) ? typeof(Guid) : null;

            public object ToDto(object originalObject, Type originalType, DataContext context) => Guid.Empty;

            public object FromDto(object dtoObject, Type originalType, DataContext context) => Results;
        }

        [Fact]
        public void PKG_8_RemotingDtoConverters()
        {
            var version = new VersionDtoConverter();
            Assert.Equal(typeof(string), version.TryGetDtoType(typeof(Version)));
            Assert.Null(version.TryGetDtoType(typeof(string)));
            Assert.Equal("1.2.3", version.ToDto(new Version(1, 2, 3), typeof(Version), new DataContext()));
            Assert.Equal(new Version(1, 2, 3), version.FromDto("1.2.3", typeof(Version), new DataContext()));

            var inner = new ResultsConverter();
            var remote = new RemoteResultsDtoConverter(inner);
            Assert.Null(remote.TryGetDtoType(typeof(IResults<int>)));
            Assert.Equal(typeof(Guid), remote.TryGetDtoType(typeof(IRemoteResults<int>)));
            Assert.Equal(typeof(IResults<int>), inner.AskedType);

            var remoteResults = Assert.IsAssignableFrom<IRemoteResults<int>>(remote.FromDto(Guid.Empty, typeof(IRemoteResults<int>), new DataContext()));
            remoteResults.Post(7);
            Assert.Equal((7, 3L), (inner.Results.Posted, remoteResults.TaskChainLength));
        }
    }
}
