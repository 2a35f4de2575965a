namespace CA.Core.Tests
{
    using System.Globalization;
    using System.Net;
    using System.Net.Http;
    using System.Net.Sockets;
    using System.Security.Cryptography.X509Certificates;
    using System.ServiceModel;
    using System.Text;
    using System.Threading;

    using CA.Core.Help;
    using CA.Core.Lifecycle;
    using CA.Core.Net;
    using CA.Core.OldClientSwitch;
    using CA.Core.ServiceControlCommunication;
    using CA.Core.ServiceControlCommunication.Messages;
    using CA.Core.ServiceControlCommunication.Private;
    using CA.Core.Tests.Host;
    using CA.Core.Udp;
    using CA.Core.Udp.Private;
    using CA.Core.Web;
    using CA.Core.Web.Firmware;
    using CA.Core.WebProxy;
    using CA.Core.WebProxy.TcpConnection;

    using Microsoft.Win32;

    using Telvonex.Remoting.Client;

    using Xunit;

    public class NetTests
    {
        // Self-signed RSA certificate with its key (PFX, empty password), CN=cam.example,
        // SAN DNS:*.wild.example, DNS:cam.example, IP:10.1.2.3; and one without a SAN.
        private const string CertificatePfx = "MIIGMQIBAzCCBfcGCSqGSIb3DQEHAaCCBegEggXkMIIF4DCCAt8GCSqGSIb3DQEHBqCCAtAwggLMAgEAMIICxQYJKoZIhvcNAQcBMBwGCiqGSIb3DQEMAQYwDgQI75rZL1k/zLkCAggAgIICmC4iKXIbsjqhAD3LMiC5mtzCVe/TFYm6e/kbSoWLLPbnAwTMem9L1k4us1VNQeOEHHFmhKQis7OoKbBVePWI7E2L4dm9BXEPIh/3kdO5dxsgcMquBRrUdF4vI3gkcPtehXBRKbY31ALWuhddVSHRE4vyiZlGRWT+HVRArdK9WRO31/6F2jwMOJudkRP8IUe3sLnN5wAl4/6PauswTIJ4WCnUEvClhS3ZTf1rFhVU+CxTo+UiiLTqiq0UT/xM9wVoGnRNMTqs65UHdOxCIImUTM0HjJQhNSjBXA9mJ1eTAAT8MT4OmQ/X8YYQPkXtgeBOSTyhyk4iMxx/mS1GbtoTY4K05ftdjnUqy1EAaP7hExzAyHDq7MoDPD3yrZCyp0rB73yY4WJwGq7NswaJhP/qRMknRGBTiPAiqwJEQ8TE7pEQAK/fGEHmfegMFZSj1TYf8OFw/ZmxIsg0EcrG7MHRhoKQgv2um0ebHPvJf1PCb1CwC6gZAzbg+uvGHT/bA2vpfahJ3b7XFwaPbagg+OomauHwwWTcWGTEz6MUG5BivvSN8judRt9n45pjK7TmBDmpPET0o6TnNzcZxkZS+jUwclfXPP36/XJgfzeGiLFs/9FTjma/S2l2iYOddHWs5pOud4FM9E8YriK8KwunJ9f4P8K0fGr5TC2VmBS8aab2j08vndo08CRD0YUkEKD2U+Yrm9c8xjkbSqEjKE4kchfu6GOiYCYLouXuhJyYNP/7d01GiY5CBILHNSyX0OlzmmOqm5CLLEqeOB+J6hzHtVkXkLXAbNOunhS+rI5GnnaqmQXhCZ92KXBNUUaqkIQzTJ7kRyTIlI77Lmt2cETdRa+16NfDMDHuXf3QOWkMIY4juO0i1+gPqI81GKcwggL5BgkqhkiG9w0BBwGgggLqBIIC5jCCAuIwggLeBgsqhkiG9w0BDAoBAqCCAqYwggKiMBwGCiqGSIb3DQEMAQMwDgQIemMG+C7gpmUCAggABIICgFJFhOq0ruYF7/sqjoDjTH+x3mNB+VtFBPSH9P2X1f3kyI/CyW8/8komITgaWyoOTuPK7V9XXuOtz1Hz0oDqWpB9sRgGxHaRTbm1Jmb6j8/r04PVeB0EfCFsouYaQdcYFQl1dSzHEZ/VRLC8XoQMxPtbXvv/oQFtRNEUflPjI8H8WaOtRdD+F7mnNlRCHiZ0Dpi8YIiNkK/ojtcRD476XnXgPlfrF2J+4ygr/OU7/wmcIlZ72b+Lx4eGqj4nvhvZOm76j4glSyK2cD6lXpzxCA+xGzFHNln/wc/41biE4mX05HazNBq/k5n7OwKEor3bde1TG63IvswpHgiK2bkEqnnnlXufqG5ib9QQ6CV6Be624tOdT+N2Oc3ZjhBSmsehN/CBymNaXKgOUJfTkCfTyPqq+l6Gn1ILZuNyKoDSjP2R4EsPY4eAs+5njbRp4rN+PNJ0LnVfSRUNcPODdbSX4Px8pw4zrP44ydaAHBqA74IZwH8i2iEXN5gLRzuXtqpxQQsptP8kaJZYeCh91AmCKfo0flpW/9pPb0Pp87/iblFq2js3mrZK4mO/YlyB4ZhxQ5WJRy1vT0AKexWEaQqp08m/u2HBcm12OF/cUYc61vqj+Q8v42VmoQhqLfQybhVyGol02bwQhzBixqG6nBG1BTutlrY/6ifmNELlWiILEWZtR/lXm1KZ8ZB0QeJM33on7aoTi6lIWD7M8bmWxaUOWuLOsTYrPmLvr9M4a3n8qfDmAkT6wuT/ZG1yYVhHW3JUk6XFGpT3xhFne/UyjngzlL3giXpHY/YuUbEfxNH6dpjFne4nqH+ZyeZrBa/H9cUnb3pyPakuFkWDssX+qQY3ddsxJTAjBgkqhkiG9w0BCRUxFgQUNFob7j8MA/xS1KnxZOXIp0neP68wMTAhMAkGBSsOAwIaBQAEFK1iwA14XGmB7AMKht9ca4pQiiXlBAiXpq5xOxTI4wICCAA=";
        private const string CertificateWithoutSan = "MIICDjCCAXegAwIBAgIUF0nC7xK3eD8Pxya0JaElU9p2t4owDQYJKoZIhvcNAQELBQAwGDEWMBQGA1UEAwwNbm9zYW4uZXhhbXBsZTAgFw0yNjEyMTMxMzU3MDdaGA8yMTI2MTExOTEzNTcwN1owGDEWMBQGA1UEAwwNbm9zYW4uZXhhbXBsZTCBnzANBgkqhkiG9w0BAQEFAAOBjQAwgYkCgYEAzXTO1JB6TgObG9Ls6G/1uv70kBIjjndAGYfhKfdgP+VH7Bn2ExdCLkf4lT5xJ5cq6FF0qTAovKx81Vux34fQfJ9MLWlqq+C7miHh8nL/Co+U9UhTWB9iSjPoGsZOYI5DZQwJd0MkxkV7isQQTYiHSQysKWoA2bgCKXiT8k7RLiMCAwEAAaNTMFEwHQYDVR0OBBYEFA/FAEhKsFfSsKfbGyCbmnuEM0o+MB8GA1UdIwQYMBaAFA/FAEhKsFfSsKfbGyCbmnuEM0o+MA8GA1UdEwEB/wQFMAMBAf8wDQYJKoZIhvcNAQELBQADgYEALrlO7uVm+CCohYClIFDkl3+5ggOy5zfU3u/hAnZE+7E2bfIBHsf8C6ejHXSXOUFmtKMPTW/tusaFcLYYqnNz5avH5FWN99IBsyTwy5m6FKhaqpUWwT0cEg4W0fdK0EpA+zFuzd2d5xcSd2niurKpGJUSU/mXnLB65fiNVi1kDj4=";

        [Fact]
        public async Task NET_2_NetworkFactsDnsAndAddressesToReachAServer()
        {
            var info = TestHost.Resolve<INetworkConfigurationInformationService>();
            Assert.Equal(IPAddress.Loopback, info.LoopBack);
            Assert.Equal(Dns.GetHostName(), info.Hostname);
            Assert.All(info.GetLocalIPAddresses(), a => Assert.Equal(AddressFamily.InterNetwork, a.AddressFamily));

            var dns = TestHost.Resolve<IDnsWrapper>();
            var entry = await dns.GetHostEntryAsync("localhost", CancellationToken.None);
            Assert.Contains(entry.AddressList, IPAddress.IsLoopback);
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => dns.GetHostEntryAsync("localhost", new CancellationToken(true)));

            // The best-interface lookup is iphlpapi (Windows); a missing target gives no addresses.
            Assert.Empty(await TestHost.Resolve<IServerAddressHelper>().GetAddressesUsedByDeviceToReachServerAsync(null));
        }

        [Fact]
        public void NET_3_UriHelpers()
        {
            Assert.True(UriHelper.IsWebUri("https://cam.example/axis-cgi"));
            Assert.False(UriHelper.IsWebUri("rtsp://cam.example/media"));
            Assert.True(UriHelper.HasScheme("RTSP://cam.example", UriHelper.RtspScheme));
            Assert.False(UriHelper.HasScheme("http://cam.example"));
            Assert.False(UriHelper.HasScheme((string)null, UriHelper.HttpAndHttpsSchemes));
            Assert.Equal("cam.example/a", UriHelper.RemoveProtocol("o3c://cam.example/a"));
            Assert.Equal("http://cam.example/", UriHelper.CleanUpAddress("http://cam.example//"));
            Assert.Equal("cam.example", UriHelper.GetDnsSafeHost("http://cam.example:8080/x"));
            Assert.Equal("cam01", UriHelper.GetDnsSafeHost("cam01"));
        }

        [Fact]
        public void NET_4_DefaultBrowserFromTheUserChoice()
        {
            const string choice = @"Software\Microsoft\Windows\Shell\Associations\UrlAssociations\http\UserChoice";
            const string progId = "NetTestsHtml";
            try
            {
                Registry.CurrentUser.DeleteSubKeyTree(choice, false);
                Assert.Equal("msedge", WebBrowserHelper.GetSystemDefaultBrowser());

                using (var key = Registry.CurrentUser.CreateSubKey(choice))
                    key.SetValue("ProgId", "FirefoxURL-308046B0AF4A39CB");
                Assert.Equal("firefox", WebBrowserHelper.GetSystemDefaultBrowser());

                // A ProgId that names no browser: its open command decides.
                using (var key = Registry.CurrentUser.CreateSubKey(choice))
                    key.SetValue("ProgId", progId);
                using (var key = Registry.ClassesRoot.CreateSubKey(progId + @"\shell\open\command"))
                    key.SetValue(null, "\"C:\\Program Files\\Google\\Chrome\\Application\\chrome.exe\" --single-argument %1");
                Assert.Equal("chrome", WebBrowserHelper.GetSystemDefaultBrowser());
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(choice, false);
                Registry.ClassesRoot.DeleteSubKeyTree(progId, false);
            }
        }

        [Fact]
        public async Task NET_5_DownloadsFirmwareWithProgress()
        {
            var body = Enumerable.Range(0, 10000).Select(i => (byte)i).ToArray();
            using var server = new LoopbackHttpServer(HttpResponse("200 OK", body));
            var progress = new ListProgress();
            var destination = new MemoryStream();

            await TestHost.Resolve<IFirmwareService>().DownloadFirmwareAsync(
                new Uri($"http://127.0.0.1:{server.Port}/firmware/camera.bin"), destination, progress, CancellationToken.None);

            Assert.Equal(body, destination.ToArray());
            Assert.Equal("GET /firmware/camera.bin HTTP/1.1", server.RequestLines.Single());
            Assert.True(progress.Values.Count > 2);
            Assert.Equal(progress.Values.OrderBy(v => v), progress.Values);
            Assert.Equal(1.0, progress.Values.Last());
        }

        [Fact]
        public async Task NET_5_ProgressEndsAtOneWhenTheDownloadFails()
        {
            var progress = new ListProgress();
            await Assert.ThrowsAsync<HttpRequestException>(() => TestHost.Resolve<IFirmwareService>().DownloadFirmwareAsync(
                new Uri($"http://127.0.0.1:{FreeTcpPort()}/camera.bin"), new MemoryStream(), progress, CancellationToken.None));
            Assert.Equal(new[] { 1.0 }, progress.Values);

            using var server = new LoopbackHttpServer(HttpResponse("404 Not Found", Encoding.ASCII.GetBytes("no such file")));
            var destination = new MemoryStream();
            await Assert.ThrowsAsync<HttpRequestException>(() => TestHost.Resolve<IFirmwareService>().DownloadFirmwareAsync(
                new Uri($"http://127.0.0.1:{server.Port}/camera.bin"), destination, null, CancellationToken.None));
            Assert.Equal(0, destination.Length);
        }

        [Fact]
        public void NET_6_ValidatesEditsAndRebuildsProxiedMessagesAndErrorPages()
        {
            var raw = "DESCRIBE rtsp://cam.example/media RTSP/1.0\r\nCSeq: 3\r\nHost: cam.example\r\n\r\nbody";
            TestHost.Resolve<IWebProxyRequestValidationService>().ValidateRequest(Encoding.ASCII.GetBytes(raw));

            var message = new WebProxyMessage(Encoding.ASCII.GetBytes(raw), true);
            Assert.Equal(WebProxyMessageProtocol.Rtsp, message.Protocol);
            Assert.Equal("DESCRIBE", message.Method);
            Assert.True(message.TryGetHeaderValue<int>("cseq", out var cseq));
            Assert.Equal(3, cseq);
            message.AddHeader("Host", "127.0.0.1:8554", overwrite: true);
            Assert.Equal(
                "DESCRIBE rtsp://cam.example/media RTSP/1.0\r\nCSeq: 3\r\nHost: 127.0.0.1:8554\r\n\r\nbody",
                Encoding.ASCII.GetString(message.GetByteArray()));

            var response = Encoding.UTF8.GetString(TestHost.Resolve<IWebErrorPageService>().GenerateErrorResponse("502 Bad Gateway", "Camera offline", "No answer from the camera"));
            var head = response.Substring(0, response.IndexOf("\r\n\r\n", StringComparison.Ordinal)).Split(new[] { "\r\n" }, StringSplitOptions.None);
            Assert.Equal("HTTP/1.1 502 Bad Gateway", head[0]);
            Assert.True(DateTime.TryParseExact(head[1].Substring("Date: ".Length), "R", CultureInfo.InvariantCulture, DateTimeStyles.None, out _), head[1]);
            Assert.Equal("Content-Length: " + Encoding.UTF8.GetByteCount(response.Substring(response.IndexOf("<!DOCTYPE", StringComparison.Ordinal))), head[2]);
            Assert.Contains("<b>Camera offline</b>", response);
        }

        [Theory]
        [InlineData("HTTP/1.1 404 Not Found", "Not Found")]
        [InlineData("RTSP/1.0 200 OK", "OK")]
        public void NET_6_ResponseStatusIsTheReasonPhrase(string statusLine, string status)
        {
            var message = new WebProxyMessage(Encoding.ASCII.GetBytes(statusLine + "\r\nContent-Length: 0\r\n\r\n"), false);
            Assert.Equal(status, message.ResponseStatus);
            Assert.Null(message.Method);
        }

        [Theory]
        [InlineData("GET /axis-cgi/param.cgi?action=list", WebProxyRequestErrorCode.TooLongUri)]
        [InlineData("GET /axis-cgi/param.cgi HTTP/1.1\r\nHost: cam.example\r\nCookie: a", WebProxyRequestErrorCode.TooLongHeaderField)]
        public void NET_6_RejectsCutOffRequests(string request, WebProxyRequestErrorCode error)
        {
            var validator = TestHost.Resolve<IWebProxyRequestValidationService>();
            var exception = Assert.Throws<InvalidWebProxyRequestException>(() => validator.ValidateRequest(Encoding.ASCII.GetBytes(request)));
            Assert.Equal(error, exception.WebProxyRequestErrorCode);
            validator.ValidateRequest(Encoding.ASCII.GetBytes("continued " + request));
        }

        [Fact]
        public async Task NET_7_TlsConnectionBetweenALocalClientAndAHost()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                var server = NewTcpConnection();
                var client = NewTcpConnection();
                // Loaded before the two sides start: Mono deadlocks when its certificate and TLS
                // providers are first set up on two threads at once.
                var certificate = Certificate();
                var accepted = Task.Run(async () => server.OpenAsServer(await listener.AcceptTcpClientAsync(), true, certificate));
                // The blocking client handshake runs off the test's synchronization context, which
                // Mono's TLS stream may need for its own continuations.
                await Task.Run(() => client.OpenAsClient(
                    new HostConnectionInfo { HostName = "127.0.0.1", Port = ((IPEndPoint)listener.LocalEndpoint).Port, IsHttps = true },
                    (sender, certificate, chain, errors) => certificate.Subject == "CN=cam.example"));
                await accepted;
                Assert.True(client.Connected);

                await client.WriteAsync(Encoding.ASCII.GetBytes("OPTIONS * RTSP/1.0\r\n\r\n"));
                Assert.Equal("OPTIONS * RTSP/1.0\r\n\r\n", Encoding.ASCII.GetString(await server.ReadAsync()));
                server.Write(Encoding.ASCII.GetBytes("RTSP/1.0 200 OK\r\n\r\n"));
                Assert.Equal("RTSP/1.0 200 OK\r\n\r\n", Encoding.ASCII.GetString(await client.ReadAsync()));

                server.Close();
                await Assert.ThrowsAnyAsync<Exception>(() => client.ReadAsync());
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public async Task NET_8_ReceiverGetsAJsonPayloadOnItsSharedLoopbackPort()
        {
            var port = FreeUdpPort();
            using var receiver = TestHost.Resolve<IUdpReceiver>();
            using var second = TestHost.Resolve<IUdpReceiver>();
            receiver.BindPort(port);
            second.BindPort(port);
            second.Dispose();

            using var sender = new UdpClient();
            var payload = Serializer.ToBytes(new RecorderStatus { Name = "recorder 1", Free = 0.25 });
            await sender.SendAsync(payload, payload.Length, new IPEndPoint(IPAddress.Loopback, port));

            var received = await receiver.ReceiveAsync<RecorderStatus>();
            Assert.Equal("recorder 1", received.Name);
            Assert.Equal(0.25, received.Free);

            // Linux hands a loopback broadcast only to sockets bound to any address.
            using var listener = new UdpClient(new IPEndPoint(IPAddress.Any, port));
            using var broadcaster = TestHost.Resolve<IUdpBroadcaster>();
            broadcaster.Init(port);
            broadcaster.Send(new RecorderStatus { Name = "recorder 2" });
            Assert.Equal("recorder 2", Serializer.To<RecorderStatus>((await listener.ReceiveAsync()).Buffer).Name);
        }

        [Fact]
        public async Task NET_9_OldServerVersionsAndInstallerOverThePacketFraming()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var server = Task.Run(() => ServeOldServerAsync(listener));
            var tcpClient = new TcpClient();
            await tcpClient.ConnectAsync(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
            using (IClientSwitchConnection connection = new ClientSwitchConnection(tcpClient.GetStream(), tcpClient))
            {
                Assert.Equal(new Version(5, 4, 1, 2), await connection.GetProductVersionAsync(CancellationToken.None));
                Assert.Null(await connection.GetProtocolVersionAsync(CancellationToken.None));
                var installer = new MemoryStream();
                await connection.DownloadClientInstallerAsync(installer, CancellationToken.None);
                Assert.Equal("setup-exe", Encoding.ASCII.GetString(installer.ToArray()));
            }

            await server;
            listener.Stop();
        }

        [Theory]
        [InlineData("cam.example", true)]
        [InlineData("A.WILD.EXAMPLE", true)]
        [InlineData("wild.example", false)]
        [InlineData("xwild.example", false)]
        [InlineData("wild.example.evil", false)]
        [InlineData("b.a.wild.example", false)]
        [InlineData("other.example", false)]
        public void NET_9_ServerNameMatchesTheCertificate(string host, bool valid)
        {
            var validator = TestHost.Resolve<ICertificateNameValidator>();
            Assert.Equal(valid, validator.Validate(Certificate(), host));
            Assert.False(validator.Validate(new X509Certificate2(Convert.FromBase64String(CertificateWithoutSan)), host));
        }

        [Fact]
        public async Task NET_9_CallerCancelIsNoTimeout()
        {
            var service = new OldClientSwitchClientService(null, null);
            var uri = new RemoteUri("127.0.0.1", FreeTcpPort(), null, null);
            var exception = await Record.ExceptionAsync(() => service.ConnectToOldRemotingProtocolAsync(uri, new CancellationToken(true)));
            Assert.IsAssignableFrom<OperationCanceledException>(exception);
        }

        [Fact]
        public async Task NET_10_StatusEventsSerializeSendAndArrive()
        {
            var sent = new CertificateAuthorityHealthCheckFailedStatusEvent
            {
                Details = "CA expired", ValidationStatus = CertificateAuthorityValidationStatus.Expired, IsThirdPartyCertificateAuthority = true,
            };
            var bytes = ServiceControlMessageSerializer.ToBytes(sent);
            Assert.StartsWith("{\"type\":\"caHealthCheckFailed\",", Encoding.UTF8.GetString(bytes));

            var port = FreeUdpPort();
            var receiver = TestHost.Resolve<IServiceControlMessageReceiver>();
            receiver.BindPort(port);
            using (var sender = new UdpClient())
                await sender.SendAsync(bytes, bytes.Length, new IPEndPoint(IPAddress.Loopback, port));
            Assert.Equal(sent, await receiver.ReceiveAsync());
            ((IDisposable)receiver).Dispose();

            // Sent to 127.255.255.255; receiving that on 127.0.0.1 is Windows' loopback rule.
            var broadcaster = TestHost.Resolve<IServiceControlMessageBroadcaster>();
            broadcaster.Init(port);
            broadcaster.Send(sent);
            ((IDisposable)broadcaster).Dispose();
        }

        [Theory]
        [InlineData(typeof(IncomingPortsBlockedStatusEvent))]
        [InlineData(typeof(DatabaseUpgradeStatusEvent))]
        [InlineData(typeof(DatabaseUpgradeStatusEvents))]
        [InlineData(typeof(ServerCertificateValidationEvent))]
        public void NET_10_EveryEventTypeComesBackAsItself(Type type)
        {
            var sent = (ServerStatusEvent)Activator.CreateInstance(type);
            var received = ServiceControlMessageSerializer.FromBytes(ServiceControlMessageSerializer.ToBytes(sent));
            Assert.IsType(type, received);
            Assert.Equal(sent, received);
        }

        [Fact]
        public void NET_10_EventsCompareByValue()
        {
            CertificateAuthorityHealthCheckFailedStatusEvent Event(string details) => new() { Details = details, ValidationStatus = CertificateAuthorityValidationStatus.Missing };
            Assert.Equal(Event("a"), Event("a"));
            Assert.Equal(Event("a").GetHashCode(), Event("a").GetHashCode());
            Assert.NotEqual(Event("a"), Event("b"));
            Assert.NotEqual(new ServerCertificateValidationEvent { ValidityState = ServerCertificateValidityState.Expired }, new ServerCertificateValidationEvent());
        }

        internal static byte[] HttpResponse(string status, byte[] body) =>
            Encoding.ASCII.GetBytes($"HTTP/1.1 {status}\r\nContent-Length: {body.Length}\r\nConnection: close\r\n\r\n").Concat(body).ToArray();

        internal static int FreeTcpPort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static int FreeUdpPort()
        {
            using var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            return ((IPEndPoint)udp.Client.LocalEndPoint).Port;
        }

        private static X509Certificate2 Certificate() => new X509Certificate2(Convert.FromBase64String(CertificatePfx), string.Empty);

        // TcpConnection is internal and made by a listener outside CA.Core.
        private static ITcpConnection NewTcpConnection() => (ITcpConnection)Activator.CreateInstance(
            typeof(ITcpConnection).Assembly.GetType("CA.Core.WebProxy.TcpConnection.TcpConnection", true), null, new WebProxyConnectionId(Guid.NewGuid()));

        /// <summary>
        /// An old server's side of the packet framing (Int32 length, then the JSON): answers the version
        /// requests and sends the installer in two chunks.
        /// </summary>
        private static async Task ServeOldServerAsync(TcpListener listener)
        {
            using var client = await listener.AcceptTcpClientAsync();
            var stream = client.GetStream();
            var chunks = new[] { "setup", "-exe" };
            for (var answered = 0; answered < 4; answered++)
            {
                var length = new byte[4];
                await ReadFullyAsync(stream, length);
                var request = new byte[BitConverter.ToInt32(length, 0)];
                await ReadFullyAsync(stream, request);
                var text = Encoding.UTF8.GetString(request);
                var chunk = text.Contains("\"Chunk\": 1") ? 1 : 0;
                var result = text.Contains("get_ProductVersion") ? "\"5.4.1.2\""
                    : text.Contains("get_ProtocolVersion") ? "{}"
                    : $"{{\"IsLastChunk\":{(chunk == 1 ? "true" : "false")},\"BytesRead\":{chunks[chunk].Length},\"Data\":\"{Convert.ToBase64String(Encoding.ASCII.GetBytes(chunks[chunk] + "??"))}\"}}";
                var answer = Encoding.UTF8.GetBytes($"{{\"Response\":{{\"Value\":{{\"Result\":{result}}}}}}}");
                await stream.WriteAsync(BitConverter.GetBytes(answer.Length), 0, 4);
                await stream.WriteAsync(answer, 0, answer.Length);
            }
        }

        private static async Task ReadFullyAsync(Stream stream, byte[] buffer)
        {
            for (var read = 0; read < buffer.Length;)
            {
                var n = await stream.ReadAsync(buffer, read, buffer.Length - read);
                if (n == 0)
                    throw new EndOfStreamException();
                read += n;
            }
        }

        public class RecorderStatus
        {
            public string Name { get; set; }

            public double Free { get; set; }
        }

        internal sealed class ListProgress : IProgress<double>
        {
            public List<double> Values { get; } = new List<double>();

            public void Report(double value)
            {
                lock (Values)
                    Values.Add(value);
            }
        }

        /// <summary>
        /// Serves one fixed HTTP response to every connection on 127.0.0.1 and keeps the request lines.
        /// </summary>
        internal sealed class LoopbackHttpServer : IDisposable
        {
            private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            private readonly List<string> requestLines = new List<string>();

            public LoopbackHttpServer(byte[] response)
            {
                listener.Start();
                Task.Run(() => ServeAsync(response));
            }

            public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

            public IReadOnlyList<string> RequestLines
            {
                get
                {
                    lock (requestLines)
                        return requestLines.ToList();
                }
            }

            public void Dispose() => listener.Stop();

            private async Task ServeAsync(byte[] response)
            {
                while (true)
                {
                    TcpClient client;
                    try
                    {
                        client = await listener.AcceptTcpClientAsync();
                    }
                    catch (Exception)
                    {
                        return;
                    }

                    using (client)
                    {
                        var stream = client.GetStream();
                        var head = new StringBuilder();
                        for (int b; !head.ToString().EndsWith("\r\n\r\n", StringComparison.Ordinal) && (b = stream.ReadByte()) >= 0;)
                            head.Append((char)b);
                        lock (requestLines)
                            requestLines.Add(head.ToString().Split('\r')[0]);
                        await stream.WriteAsync(response, 0, response.Length);
                    }
                }
            }
        }
    }

    [CollectionDefinition(nameof(PingUrlCollection), DisableParallelization = true)]
    public class PingUrlCollection
    {
    }

    /// <summary>
    /// The ping URLs are reached through the process's proxy setting (http_proxy), pointed at a local
    /// server; so these tests run alone.
    /// </summary>
    [Collection(nameof(PingUrlCollection))]
    public class NetPingTests
    {

        [Fact]
        public async Task NET_1_ReportsOnlineWhenThePingUrlAnswers()
        {
            using var server = new NetTests.LoopbackHttpServer(NetTests.HttpResponse("204 No Content", new byte[0]));
            var service = TestHost.Resolve<IInternetAvailabilityService>();
            await WithPingUrlsAtAsync(server.Port, service, async () =>
            {
                Assert.True(await service.GetIsConnectedToInternetAsync(new CancellationTokenSource(10000).Token));
                Assert.True(service.IsConnectedToInternet);
                Assert.Contains("GET http://vendor.example/licenses/ping HTTP/1.1", server.RequestLines);
            });
        }

        [Fact]
        public async Task NET_1_RestartWhileOnlineEndsTheStartUpWait()
        {
            using var server = new NetTests.LoopbackHttpServer(NetTests.HttpResponse("204 No Content", new byte[0]));
            var service = TestHost.Resolve<IInternetAvailabilityService>();
            await WithPingUrlsAtAsync(server.Port, service, async () =>
            {
                Assert.True(await service.GetIsConnectedToInternetAsync(new CancellationTokenSource(10000).Token));
                ((IStoppableService)service).Stop();
                ((IStartableService)service).Start();
                Assert.True(await service.GetIsConnectedToInternetAsync(new CancellationTokenSource(10000).Token));
            });
        }

        [Fact]
        public async Task NET_11_NoManualOpensWhileOffline()
        {
            var help = TestHost.Resolve<IOnlineHelpService>();
            Assert.Equal("https", help.OnlineManualUri.Scheme);
            await WithPingUrlsAtAsync(NetTests.FreeTcpPort(), TestHost.Resolve<IInternetAvailabilityService>(), async () =>
                Assert.False(await help.TryOpenOnlineManualAsync()));
        }

        private static async Task WithPingUrlsAtAsync(int port, IInternetAvailabilityService service, Func<Task> test)
        {
            Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + port);
            Environment.SetEnvironmentVariable("no_proxy", "127.0.0.1,localhost");
            ((IStartableService)service).Start();
            try
            {
                await test();
            }
            finally
            {
                ((IStoppableService)service).Stop();
                Environment.SetEnvironmentVariable("http_proxy", null);
                Environment.SetEnvironmentVariable("no_proxy", null);
            }
        }
    }
}
