/*
 * Wraps one TCP connection of the web proxy, optionally with TLS layered on top. OpenAsServer
 * takes over a client that has already been accepted, and OpenAsClient dials a remote host, either
 * directly or through a proxy. One of the Open methods must run first, because it sets the client
 * and stream fields that ReadAsync, Write, WriteAsync and ReadTimeout rely on. Reads and writes
 * use the TLS stream when one was set up and the raw network stream otherwise. Open failures
 * surface as OpenTcpConnectionException, and failures of the Connected check are recorded in the
 * exception statistics service.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.Core.Logging;
using CA.Core.Telemetering;
using CA.Core.Telemetering.ExceptionStatistics;

namespace CA.Core.WebProxy.TcpConnection
{
    class TcpConnection : ITcpConnection
    {
        private const string ExceptionStatisticsGroupId = "WebProxyTcpConnection";
        private readonly IExceptionStatisticsService exceptionStatisticsService;
        private TcpClient tcpClient;
        private NetworkStream networkStream;
        private SslStream sslStream;
        /// <summary>
        /// Holds at most 8192 bytes per read. Every ReadAsync call reuses this one buffer, so reads
        /// on one connection must not overlap.
        /// </summary>
        private byte[] requestBuffer = new byte[8192];
        /// <summary>
        /// Has a single slot, so at most one write runs on the TLS stream at a time. Write and
        /// WriteAsync share it, so sync and async writes also exclude each other.
        /// </summary>
        private readonly SemaphoreSlim sslSemaphore = new SemaphoreSlim(1);

        public TcpConnection(IExceptionStatisticsService exceptionStatisticsService, WebProxyConnectionId proxyConnectionId)
        {
            this.exceptionStatisticsService = exceptionStatisticsService;
            this.ProxyConnectionId = proxyConnectionId;
        }

        public WebProxyConnectionId ProxyConnectionId { get; set; }

        /// <summary>
        /// Returns false rather than throwing when no client exists yet or the underlying check
        /// fails.
        /// </summary>
        public bool Connected => this.IsConnected();

        /// <summary>
        /// Works only after an Open call has set the network stream. The timeout goes on the raw
        /// stream, which the TLS stream reads through.
        /// </summary>
        public int ReadTimeout 
        { 
            get => this.networkStream.ReadTimeout; 
            set
            {
                this.networkStream.ReadTimeout = value;
            }
        }

        /// <summary>
        /// Uses the accepted client as is. For HTTPS it then runs the TLS server handshake
        /// synchronously, so this call blocks until the handshake completes or fails.
        /// </summary>
        public void OpenAsServer(TcpClient client, bool isHttps, X509Certificate2 certificate)
        {
            try
            {
                this.tcpClient = client;
                this.networkStream = client.GetStream();
                if (isHttps)
                {
                    Log.Debug($"Setting up secure connection {ProxyConnectionId}");
                    // Passes no validation or selection callbacks. The handshake asks for no
                    // client certificate, skips revocation checks, and SslProtocols.None leaves
                    // the protocol choice to the operating system.
                    this.sslStream = new SslStream(networkStream, false, null, null);
                    this.sslStream.AuthenticateAsServer(certificate, false, SslProtocols.None, false);
                }
            }
            catch (AuthenticationException ae)
            {
                throw new OpenTcpConnectionException($"TLS authentication failed for connection {ProxyConnectionId}.", ErrorCode.FailedToConnect, ae);
            }
            catch (ArgumentException ae)
            {
                throw new OpenTcpConnectionException($"Failed to establish connection {ProxyConnectionId}, see inner exception.", ErrorCode.FailedToConnect, ae);
            }
            catch (InvalidOperationException ioe)
            {
                throw new OpenTcpConnectionException($"Failed to establish connection {ProxyConnectionId}, see inner exception.", ErrorCode.FailedToConnect, ioe);
            }
            catch (NotSupportedException nse)
            {
                throw new OpenTcpConnectionException($"Failed to establish connection {ProxyConnectionId}, see inner exception.", ErrorCode.FailedToConnect, nse);
            }
            catch (Exception e) when (e.IsNotFatal())
            {
                throw new OpenTcpConnectionException($"Failed to establish connection {ProxyConnectionId}, see inner exception.", ErrorCode.FailedToConnect, e);
            }
        }

        /// <summary>
        /// Connects to the host, or to the configured proxy when one parses, and then runs the TLS
        /// client handshake if IsHttps is set. The handshake validates against the original host
        /// name.
        /// </summary>
        public void OpenAsClient(HostConnectionInfo hostConnectionInfo, RemoteCertificateValidationCallback certificateValidationCallback)
        {
            // Returns without opening anything, so afterwards Connected stays false and no stream
            // exists.
            if (string.IsNullOrEmpty(hostConnectionInfo?.HostName))
            {
                Log.Warn("Could not open new TCP connection, missing host connection info.");
                return;
            }
            // Starts empty so the catch messages still format when a failure happens before the
            // URI is built.
            string connectionUri = string.Empty;
            try
            {
                // Creates an IPv4-only client, which is needed here because any local bind has to
                // happen on this socket before Connect.
                this.tcpClient = new TcpClient(AddressFamily.InterNetwork);

                // The rebind has to come before Connect, since a socket can only be bound to a
                // local address before it connects.
                if (IsLinkLocal(hostConnectionInfo.HostName))
                {
                    RebindLinkLocalSocket(hostConnectionInfo.InterfaceId);
                }

                var hostName = hostConnectionInfo.HostName;
                var port = hostConnectionInfo.Port;
                var scheme = hostConnectionInfo.IsHttps ? Uri.UriSchemeHttps : Uri.UriSchemeHttp;
                var proxyAddress = hostConnectionInfo.O3CProxyAddress;

                // Sends the TCP connection to the proxy instead of the target. The scheme becomes
                // plain http because the proxy is always reached without TLS at this level.
                if (!string.IsNullOrWhiteSpace(proxyAddress))
                {
                    var prefixHttp = Uri.UriSchemeHttp + Uri.SchemeDelimiter;

                    try
                    {
                        var proxyUri = proxyAddress.StartsWith(prefixHttp, StringComparison.CurrentCulture)
                            ? new Uri(proxyAddress)
                            : new Uri(prefixHttp + proxyAddress);

                        hostName = proxyUri.Host;
                        port = proxyUri.Port;
                        scheme = Uri.UriSchemeHttp;

                        Log.Debug("Using proxy {0} for TCP channel {1}", proxyAddress, proxyUri);
                    }
                    catch (UriFormatException ex)
                    {
                        Log.Warn($"Failed to parse proxy uri: {proxyAddress} Error: {ex}");
                    }
                }

                connectionUri = $"{scheme}://{hostName}:{port}";
                Log.Debug($"Setting up connection to remote host {ProxyConnectionId}: {connectionUri}");
                
                tcpClient.Connect(hostName, port);
                networkStream = tcpClient.GetStream();
                if (hostConnectionInfo.IsHttps)
                {
                    sslStream = new SslStream(networkStream, false, certificateValidationCallback, null);
                    Log.Debug($"Authenticating as client {ProxyConnectionId}: {connectionUri}");
                    // Uses the original HostName even when the connection goes through a proxy, so
                    // certificate name checks refer to the target host. Revocation checking is
                    // enabled here.
                    sslStream.AuthenticateAsClient(hostConnectionInfo.HostName, null, SslProtocols.None, true);
                }
            }
            catch (AuthenticationException ae)
            {
                throw new OpenTcpConnectionException($"TLS authentication failed for connection {ProxyConnectionId}.", ErrorCode.FailedToConnect, ae);
            }
            catch (ArgumentException ae)
            { 
                throw new OpenTcpConnectionException($"Failed to open connection {ProxyConnectionId}: {connectionUri}, see inner exception.", ErrorCode.FailedToConnect, ae); 
            }
            catch (InvalidOperationException ioe)
            {
                throw new OpenTcpConnectionException($"Failed to open connection {ProxyConnectionId}: {connectionUri}, see inner exception.", ErrorCode.FailedToConnect, ioe);
            }
            catch (NotSupportedException nse)
            {
                throw new OpenTcpConnectionException($"Failed to open connection {ProxyConnectionId}: {connectionUri}, see inner exception.", ErrorCode.FailedToConnect, nse);
            }
            catch (Exception e) when (e.IsNotFatal())
            {
                throw new OpenTcpConnectionException($"Failed to open connection {ProxyConnectionId}: {connectionUri}, see inner exception.", ErrorCode.FailedToConnect, e);
            }
        }

        /// <summary>
        /// Does nothing if no client was ever created. It does not clear the stream fields.
        /// </summary>
        public void Close()
        {
            if (this.tcpClient == null)
            {
                return;
            }
            this.tcpClient.Close();
            Log.Debug($"Closed connection {ProxyConnectionId}.");
        }

        /// <summary>
        /// Waits for the next chunk from the active stream and returns a fresh array holding only
        /// the bytes that arrived, at most 8192 per call.
        /// </summary>
        public async Task<byte[]> ReadAsync()
        {
            var streamByteCount = await GetStream().ReadAsync(requestBuffer, 0, requestBuffer.Length);
            // A zero-byte read means the peer closed its end, so it is reported as an exception
            // rather than as an empty array.
            if (streamByteCount == 0)
            {
                throw new ReadTcpConnectionException("Received 0 bytes from stream.");
            }
            
            // Copies the data out so callers are unaffected when the next read overwrites the
            // shared buffer.
            return requestBuffer.Take(streamByteCount).ToArray();
        }

        /// <summary>
        /// Writes the whole buffer synchronously. When TLS is active, the write runs under the
        /// semaphore.
        /// </summary>
        public void Write(byte[] buffer)
        {
            var stream = GetStream();
            // Data for a stream that cannot be written is dropped with only a debug log and no
            // exception.
            if (!stream.CanWrite)
            {
                Log.Debug($"Tried to write {buffer.Length} bytes to non writable stream of connection {ProxyConnectionId}");
                return;
            }

            // Only TLS writes are serialised, because SslStream does not allow concurrent writes.
            // Raw network writes skip the semaphore.
            var isSsl = this.sslStream is not null;
            if (isSsl)
            {
                sslSemaphore.Wait();
            }

            try
            {
                stream.Write(buffer, 0, buffer.Length);
            }
            finally
            {
                // Releases the slot in finally so that a failing write cannot leave later writers
                // waiting forever.
                if (isSsl)
                {
                    sslSemaphore.Release();
                }
            }
        }

        /// <summary>
        /// The asynchronous counterpart of Write, following the same drop-if-unwritable and
        /// TLS-serialisation rules.
        /// </summary>
        public async Task WriteAsync(byte[] buffer)
        {
            var stream = GetStream();
            if (!stream.CanWrite)
            {
                Log.Debug($"Tried to write {buffer.Length} bytes to non writable stream of connection {ProxyConnectionId}");
                return;
            }

            var isSsl = this.sslStream is not null;
            if (isSsl)
            {
                await sslSemaphore.WaitAsync();
            }

            try
            {
                await stream.WriteAsync(buffer.AsMemory(0, buffer.Length));
            }
            finally
            {
                if (isSsl)
                {
                    sslSemaphore.Release();
                }
            }
        }

        /// <summary>
        /// Picks the TLS stream whenever one was created, so callers never write plaintext under an
        /// encrypted session.
        /// </summary>
        private Stream GetStream()
        {
            if (this.sslStream != null)
            {
                return this.sslStream;
            }

            return this.networkStream;
        }

        /// <summary>
        /// Treats IPv4 169.254.x.x and IPv6 fe80: prefixes as link-local. Lowercasing lets
        /// "FE80::1" match as well.
        /// </summary>
        private static bool IsLinkLocal(string hostname)
        {
            return hostname != null
                   && (hostname.StartsWith("169.254.", StringComparison.Ordinal)
                   || hostname.ToLower(CultureInfo.InvariantCulture).StartsWith("fe80:", StringComparison.Ordinal));
        }

        /// <summary>
        /// Binds the socket to an IPv4 address of the interface whose Id matches exactly, so
        /// link-local traffic leaves through that interface.
        /// </summary>
        private void RebindLinkLocalSocket(string interfaceId)
        {
            if (string.IsNullOrEmpty(interfaceId))
            {
                Log.Warn($"Failed to rebind link-local socket: Interface ID was null or empty.");
                return;
            }

            try
            {
                NetworkInterface networkInterface = NetworkInterface.GetAllNetworkInterfaces()
                    ?.FirstOrDefault(networkInterface => networkInterface?.Id != null && networkInterface.Id.Equals(interfaceId, StringComparison.Ordinal));

                // Takes the first IPv4 unicast address on the interface that is not the loopback
                // address.
                UnicastIPAddressInformation? sourceAddress = networkInterface?.GetIPProperties()
                    ?.UnicastAddresses
                    ?.FirstOrDefault(source => source?.Address != null && source.Address.AddressFamily == AddressFamily.InterNetwork && !source.Address.Equals(IPAddress.Loopback));

                // A missing interface or address is only logged, and Connect then proceeds with
                // the system's default source selection.
                if (sourceAddress is null)
                {
                    Log.Warn($"Failed to rebind link-local socket: {(networkInterface == null ? "Network interface" : "Source address")} not found!");
                    return;
                }

                Socket? socket = tcpClient?.Client;
                if (socket is null)
                {
                    Log.Warn($"Failed to rebind link-local socket: TCP client was null.");
                    return;
                }

                // Port 0 (MinPort) lets the operating system choose an ephemeral local port.
                socket.Bind(new IPEndPoint(sourceAddress.Address, IPEndPoint.MinPort));
                Log.Debug($"Rebound link-local socket.\n(Source address: {sourceAddress.Address})");
            }
            catch (Exception e) when (e.IsNotFatal())
            {
                Log.Warn($"Failed to open link-local TcpConnection: {e}");
                throw;
            }
        }

        private bool IsConnected()
        {
            try
            {
                return this.tcpClient?.Connected == true;
            }
            catch (Exception e)
            {
                Log.Warn($"Failed to get value of TCP client 'Connected' property: {e}");
                exceptionStatisticsService?.AddGroup(TelemetryCategory.WebProxy, ExceptionStatisticsGroupId);
                exceptionStatisticsService?.AddException(ExceptionStatisticsGroupId, e);
                return false;
            }
        }
    }
}
