namespace CA.Core.Tests
{
    using System.Collections.Concurrent;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Runtime.Serialization;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.ServiceModel.Dispatcher;
    using System.Text;
    using System.Threading;

    using CA.Core.ApplicationSettings;
    using CA.Core.DeploymentAgent;
    using CA.Core.DeploymentAgent.Installation;
    using CA.Core.DeploymentAgent.Private.Messages;
    using CA.Core.DynamicProxy;
    using CA.Core.Tests.Host;
    using CA.Core.Wcf;

    using Microsoft.Win32;

    using Newtonsoft.Json.Linq;

    using Telvonex.Core.Contracts;

    using Xunit;

    [ServiceContract]
    public interface ICalculatorFacade
    {
        [OperationContract]
        int Add(int a, int b);
    }

    public class BulkEvent : EventArgs
    {
        public string Payload { get; set; }

        public object Detail { get; set; }
    }

    public class BulkDetail
    {
        public int Code { get; set; }
    }

    public class EventHolder
    {
        public object Item { get; set; }
    }

    /// <summary>
    /// The configured bindings (message security, Kerberos) need Windows; Mono runs the plumbing over a
    /// NetTcpBinding without security. The deployment agent tests share the uninstaller marker file and
    /// the registry values, so they stay in this one class (run one after another).
    /// </summary>
    public class WcfTests
    {
        private const string AgentKey = @"Software\Telvonex Communications\TELVONEX Deployment Agent";

        private static readonly BindingOptions Options = new BindingOptions
        {
            ProtocolType = CA.Core.Wcf.ProtocolType.Http,
            ReaderQuotasMaxArrayLength = 1 << 20,
            ReaderQuotasMaxDepth = 64,
            SerializerMaxItemsInObjectGraph = 65536,
        };

        private static Binding MonoBinding() => new NetTcpBinding(SecurityMode.None) { SendTimeout = TimeSpan.FromSeconds(20) };

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>Hosts the facade as ServiceHostInitializer.BindHost does, with an interceptor on every operation.</summary>
        private static ServiceHost HostCalculator(string address, Action<IInvocation> interceptor)
        {
            var host = new AutofacProviderServiceHost(typeof(CalculatorFacade), new Uri(address));
            var endpoint = host.AddServiceEndpoint(typeof(ICalculatorFacade), MonoBinding(), nameof(ICalculatorFacade));
            foreach (var operation in endpoint.Contract.Operations)
            {
                operation.Behaviors.Add(new OperationInterceptorBehavior(typeof(CalculatorFacade), operation.SyncMethod, interceptor));
            }

            host.Open();
            return host;
        }

        [Fact]
        public void WCF_1_HostsAServiceWithInstancesFromTheContainerAndAnInterceptor()
        {
            var address = "net.tcp://127.0.0.1:" + FreePort() + "/calculator";
            var seen = new List<IInvocation>();
            var host = HostCalculator(address, invocation =>
            {
                seen.Add(invocation);
                invocation.Proceed();
                invocation.ReturnValue = (int)invocation.ReturnValue * 10;
            });
            try
            {
                var factory = new ChannelFactory<ICalculatorFacade>(MonoBinding(), new EndpointAddress(address + "/" + nameof(ICalculatorFacade)));
                Assert.Equal(50, factory.CreateChannel().Add(2, 3));
                factory.Close();

                var invocation = Assert.Single(seen);
                Assert.Equal("Add", invocation.TargetMethod.Name);
                Assert.Equal(new object[] { 2, 3 }, invocation.Arguments);
                Assert.Same(TestHost.Resolve<CalculatorFacade>(), invocation.TargetInstance);
            }
            finally
            {
                host.Close();
            }

            // The configured binding (message security over http) opens here; calls over it need Windows.
            var initialized = TestHost.Resolve<IServiceHostInitializer>().BindServiceType(
                typeof(CalculatorFacade), typeof(ICalculatorFacade), "http://127.0.0.1:" + FreePort() + "/calculator", Options, _ => { });
            try
            {
                Assert.IsType<AutofacProviderServiceHost>(initialized);
                Assert.Equal(CommunicationState.Opened, initialized.State);
                Assert.All(initialized.Description.Endpoints.Single().Contract.Operations, o => Assert.NotNull(o.Behaviors.Find<OperationInterceptorBehavior>()));
            }
            finally
            {
                initialized.Close();
            }
        }

        private class RecordingInspector : IClientMessageInspector
        {
            public List<string> Actions { get; } = new List<string>();

            public object BeforeSendRequest(ref Message request, IClientChannel channel)
            {
                Actions.Add(request.Headers.Action);
                return null;
            }

            public void AfterReceiveReply(ref Message reply, object correlationState)
            {
            }
        }

        [Fact]
        public void WCF_2_CreatesChannelFactoriesWithCredentialsAndAnInspector()
        {
            var address = "net.tcp://127.0.0.1:" + FreePort() + "/calculator";
            var host = HostCalculator(address, invocation => invocation.Proceed());
            try
            {
                // Windows credentials (Mono's factories have no ClientCredentials behavior to carry them) are checked by reading.
                var inspector = new RecordingInspector();
                var factory = (ChannelFactory<ICalculatorFacade>)TestHost.Resolve<IChannelFactoryInitializer>().CreateChannelFactory(
                    typeof(ICalculatorFacade), address + "/" + nameof(ICalculatorFacade), null, Options, inspector);
                // The widened clock skew keeps timestamps, so replays are still detected (Mono's service side defaults to off).
                Assert.True(((CustomBinding)factory.Endpoint.Binding).Elements.Find<SymmetricSecurityBindingElement>().LocalClientSettings.DetectReplays);

                // The factory's endpoint keeps its address, contract and inspector; Mono carries it over a binding it supports.
                factory.Endpoint.Binding = MonoBinding();
                Assert.Equal(7, factory.CreateChannel().Add(3, 4));
                factory.Close();
                Assert.Single(inspector.Actions, a => a.EndsWith("/Add"));

                Assert.Throws<InvalidOperationException>(() => TestHost.Resolve<IChannelFactoryInitializer>().CreateChannelFactory(typeof(IDisposable), address, null, Options));
            }
            finally
            {
                host.Close();
            }
        }

        [Fact]
        public void WCF_3_SplitsALargeEventIntoChunksAndReadsItBack()
        {
            var serializer = TestHost.Resolve<IEventSerializer>();
            var policy = TestHost.Resolve<IEventChannelPolicy>();
            var payload = new string('x', 2500000);

            var chunks = serializer.SerializeEvent(new BulkEvent { Payload = payload }).ToList();

            Assert.Equal(3, chunks.Count);
            Assert.Equal(new[] { false, false, true }, chunks.Select(c => c.IsLastChunk));
            Assert.Equal(1, policy.GetNumberOfChunksToSend(chunks));
            Assert.Equal(payload, ((BulkEvent)Assert.Single(serializer.DeserializeEvents(chunks))).Payload);
        }

        [Fact]
        public void WCF_3_ReadsEventsOneAfterAnotherWithTheirKnownSubtypes()
        {
            var serializer = TestHost.Resolve<IEventSerializer>();
            var chunks = serializer.SerializeEvent(new BulkEvent { Payload = new string('y', 1500000) })
                .Concat(serializer.SerializeEvent(new BulkEvent { Payload = "small", Detail = new BulkDetail { Code = 7 } }, typeof(BulkDetail)))
                .ToList();

            var events = serializer.DeserializeEvents(chunks).Cast<BulkEvent>().ToList();

            Assert.Equal(new[] { 1500000, 5 }, events.Select(e => e.Payload.Length));
            Assert.Equal(7, ((BulkDetail)events[1].Detail).Code);
        }

        [Theory]
        [InlineData(new[] { 600 * 1024, 400 * 1024, 100 * 1024 }, 2)]
        [InlineData(new[] { 1024 * 1024, 1 }, 1)]
        [InlineData(new int[0], 0)]
        public void WCF_3_CountsTheChunksThatFitOneTrip(int[] sizes, int expected)
        {
            var events = sizes.Select(size => new SerializedEvent("T", null, new byte[size]));
            Assert.Equal(expected, TestHost.Resolve<IEventChannelPolicy>().GetNumberOfChunksToSend(events));
        }

        [Fact]
        public void WCF_3_SendsAtMostAHundredEventsAndNoOversizedOne()
        {
            var policy = TestHost.Resolve<IEventChannelPolicy>();
            Assert.Equal(100, policy.GetNumberOfChunksToSend(Enumerable.Range(0, 150).Select(_ => new SerializedEvent("T", null, new byte[10]))));
            Assert.Throws<ParameterException>(() => policy.GetNumberOfChunksToSend(new[] { new SerializedEvent("T", null, new byte[1024 * 1024 + 1]) }));
        }

        [Theory]
        [InlineData("CA.Core.Tests.BulkDetail", true)]
        [InlineData("CA.Core.Tests.NoSuchType", false)]
        public void WCF_1_SerializerBehaviorReadsTypesTheContractDoesNotKnowByTheirNames(string typeName, bool read)
        {
            // Mono's serializer writes such types without asking the resolver, so the read side is what runs here.
            var xml = "<EventHolder xmlns=\"http://schemas.datacontract.org/2004/07/CA.Core.Tests\" xmlns:i=\"http://www.w3.org/2001/XMLSchema-instance\">" +
                "<Item i:type=\"a:" + typeName + "\" xmlns:a=\"" + typeof(BulkDetail).Assembly.FullName + "\"><Code>42</Code></Item></EventHolder>";
            var settings = new DataContractSerializerSettings { DataContractResolver = TestHost.Resolve<ISerializerBehavior>().DataContractResolver };
            var serializer = new DataContractSerializer(typeof(EventHolder), settings);

            if (read)
            {
                Assert.Equal(42, ((BulkDetail)((EventHolder)serializer.ReadObject(new MemoryStream(Encoding.UTF8.GetBytes(xml)))).Item).Code);
            }
            else
            {
                Assert.Throws<SerializationException>(() => serializer.ReadObject(new MemoryStream(Encoding.UTF8.GetBytes(xml))));
            }
        }

        /// <summary>The agent on 127.0.0.1: answers registration, environment and proxy, and records each request.</summary>
        private sealed class AgentServer : IDisposable
        {
            private readonly HttpListener listener = new HttpListener();

            public AgentServer(string registrationReply)
            {
                Url = "http://127.0.0.1:" + FreePort() + "/";
                listener.Prefixes.Add(Url);
                listener.AuthenticationSchemes = AuthenticationSchemes.Basic;
                listener.Start();
                Task.Run(async () =>
                {
                    while (listener.IsListening)
                    {
                        HttpListenerContext context;
                        try
                        {
                            context = await listener.GetContextAsync();
                        }
                        catch (Exception) when (!listener.IsListening)
                        {
                            return;
                        }

                        var identity = (HttpListenerBasicIdentity)context.User.Identity;
                        var body = new StreamReader(context.Request.InputStream).ReadToEnd();
                        var path = context.Request.Url.AbsolutePath;
                        Requests.Enqueue((context.Request.HttpMethod + " " + path, identity.Name + ":" + identity.Password, body));
                        var reply = Encoding.UTF8.GetBytes(path == "/registration" ? registrationReply : path == "/environment" ? "{\"inventory_frontend_url\":\"https://inventory.example\"}" : "");
                        context.Response.OutputStream.Write(reply, 0, reply.Length);
                        context.Response.Close();
                    }
                });
            }

            public string Url { get; }

            public ConcurrentQueue<(string Request, string Credentials, string Body)> Requests { get; } = new ConcurrentQueue<(string, string, string)>();

            public void Dispose() => listener.Close();
        }

        private static AgentServer StartAgent(string registrationReply = "{\"token\":\"tok-1\",\"identity\":\"id-1\"}")
        {
            var agent = new AgentServer(registrationReply);
            using (var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).CreateSubKey(AgentKey))
            {
                key.SetValue("TELVONEX_DM_URL", agent.Url);
                key.SetValue("TELVONEX_DM_USER", "agent-user");
                key.SetValue("TELVONEX_DM_PASSWORD", "agent-password");
            }

            return agent;
        }

        private static void StopAgent(AgentServer agent)
        {
            agent.Dispose();
            RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).DeleteSubKeyTree(AgentKey, false);
        }

        /// <summary>The uninstaller in the agent's folder next to CA.Core marks the agent as installed by this client.</summary>
        private static string MarkInstalled()
        {
            var folder = Path.Combine(Path.GetDirectoryName(typeof(IDeploymentAgentService).Assembly.Location), DeploymentAgentConstants.NameOfInstallationFolder);
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, DeploymentAgentConstants.NameOfUninstaller), "");
            return folder;
        }

        [Fact]
        public async Task WCF_4_RegistersTheAgentAndPushesTheProxy()
        {
            var agent = StartAgent();
            var folder = MarkInstalled();
            try
            {
                var service = TestHost.Resolve<IDeploymentAgentService>();
                var registration = await service.RegisterDeploymentAgentAsync("server-01", CancellationToken.None);
                await service.SetProxyIfInstalledAsync("http://proxy.example:3128");

                Assert.Equal(("https://inventory.example", "tok-1"), (registration.Environment, registration.RegistrationToken));
                var requests = agent.Requests.ToDictionary(r => r.Request);
                Assert.Equal(new[] { "GET /environment", "POST /proxy", "POST /registration" }, requests.Keys.OrderBy(k => k));
                Assert.All(requests.Values, r => Assert.Equal("agent-user:agent-password", r.Credentials));
                var message = JObject.Parse(requests["POST /registration"].Body);
                Assert.Equal("server-01", (string)message["name"]);
                Assert.Matches("^[^:]{16}:[^:]{16}$", (string)message["secret"]);
                Assert.Equal("http://proxy.example:3128", (string)JObject.Parse(requests["POST /proxy"].Body)["proxy"]);
            }
            finally
            {
                Directory.Delete(folder, true);
                StopAgent(agent);
            }
        }

        [Fact]
        public async Task WCF_4_AnEmptyRegistrationReplyOrABadProxyFails()
        {
            var agent = StartAgent("null");
            try
            {
                await Assert.ThrowsAsync<DeploymentAgentException>(() => TestHost.Resolve<IDeploymentAgentService>().RegisterDeploymentAgentAsync("server-01", CancellationToken.None));
                await Assert.ThrowsAsync<DeploymentAgentException>(() => TestHost.Resolve<IDeploymentAgentService>().SetProxyAsync("no proxy uri", CancellationToken.None));
            }
            finally
            {
                StopAgent(agent);
            }
        }

        [Fact]
        public void WCF_4_SecretsNeverHoldTheSeparator()
        {
            var creator = TestHost.Resolve<IRegistrationMessageCreator>();
            Assert.All(Enumerable.Range(0, 300), _ => Assert.Equal(2, creator.CreateRegistrationMessage("s").Secret.Split(':').Length));
        }

        [Fact]
        public async Task WCF_5_ReportsItsOwnInstallationAndFailsWithoutAnInstaller()
        {
            // Installing and uninstalling run the Windows installer, and the "installed elsewhere" check
            // asks the service controller: checked by reading.
            var folder = MarkInstalled();
            try
            {
                var installation = TestHost.Resolve<IDeploymentAgentInstallationService>();
                Assert.Equal(DeploymentAgentState.Installed, await installation.GetInstallationStateAsync(TimeSpan.FromSeconds(5)));
                await Assert.ThrowsAsync<DeploymentAgentException>(() => installation.InstallDeploymentAgentAsync(CancellationToken.None));
                await Assert.ThrowsAnyAsync<OperationCanceledException>(() => installation.UninstallDeploymentAgentAsync(new CancellationToken(true)));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
