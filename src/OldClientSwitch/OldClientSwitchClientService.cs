/*
 * Opens a client connection over an older remoting protocol. ConnectToOldRemotingProtocolAsync
 * makes a TCP connection with a 20 second limit and wraps it in TLS that presents a client
 * certificate. It then writes a fixed header and runs Negotiate authentication over the TLS
 * stream. After a short packet exchange it hands the stream and the TcpClient to a
 * ClientSwitchConnection, while ValidateCertificate decides whether the server certificate is
 * accepted.
 */
using System;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.Core.Logging;
using Telvonex.Remoting.Client;
using CA.Core.Certificates;
using CA.Core.Extensions.System.Net;

namespace CA.Core.OldClientSwitch;

public class OldClientSwitchClientService : IOldClientSwitchClientService
{
    /// <summary>
    /// Ends in CRLF CRLF and is written right after the TLS handshake, before Negotiate
    /// authentication begins.
    /// </summary>
    private static readonly byte[] AuthHeader = Encoding.UTF8.GetBytes("User-Agent: Telvonex.Remoting.N\r\n\r\n");
    /// <summary>
    /// Combined with the host to form the service principal name for Negotiate.
    /// </summary>
    private static readonly string SpnServiceName = "ACSService";
    private readonly IRemotingCertificateService _certificateService;
    private readonly ICertificateNameValidator _certificateNameValidator;
    private const int TcpClientTimeout = 20; // 20 second timeout
    /// <summary>
    /// Used as the TLS target host instead of uri.Host, so SslStream checks the certificate name
    /// against this constant; ValidateCertificate then rechecks a name mismatch against uri.Host.
    /// </summary>
    private const string TargetHost = "windowsclientapi";

    public OldClientSwitchClientService(IRemotingCertificateService remotingCertificateService, ICertificateNameValidator certificateNameValidator)
    {
        _certificateService = remotingCertificateService;
        _certificateNameValidator = certificateNameValidator;
    }

    public async Task<IClientSwitchConnection> ConnectToOldRemotingProtocolAsync(RemoteUri uri, CancellationToken ct)
    {
        var client = new TcpClient();
        // Linked to ct, so either the caller's cancellation or the timeout set below stops the
        // connect.
        var connectCts = CancellationTokenSource.CreateLinkedTokenSource(ct);
        try
        {
            connectCts.CancelAfter(TimeSpan.FromSeconds(TcpClientTimeout));

            Log.Debug($"Starting connection for old client switch {uri}");
            try
            {
                await client.ConnectAsync(uri.Host, uri.Port, connectCts.Token).ConfigureAwait(false);
            }
            catch (OperationCanceledException) when (!ct.IsCancellationRequested)
            {
                // Only the timeout gets here; a caller cancel stays an OperationCanceledException.
                throw new CommunicationException($"Connection timed out at {uri.Host}:{uri.Port}.");
            }

            // Passing false as leaveInnerStreamOpen below means that disposing the SslStream also
            // closes this network stream.
            var tcpStream = client.GetStream();
            var clientCertificate = _certificateService.CreateRemotingCertificateForClientValidation();
            // The client certificate is disposed when this block ends, after the handshake has
            // used it.
            using (clientCertificate)
            {
                var clientCertificates = new X509CertificateCollection { clientCertificate };
                Log.Debug($"Starting TLS handshake for old client switch {uri}");
                // The net48 overload takes the same values as the options of newer .NET: the
                // callbacks go to the SslStream, the rest to AuthenticateAsClientAsync, which takes
                // no token, so the TLS handshake has no 20 second limit.
                var tlsStream = new SslStream(tcpStream, false,
                    (_, certificate, chain, errors) => ValidateCertificate(certificate, chain, errors, uri.CustomCertificateValidator, new DnsEndPoint(uri.Host, uri.Port)),
                    (sender, host, certificates, certificate, issuers) => certificates[0]);
                // Cancellation through ct cannot interrupt this handshake either.
                await tlsStream.AuthenticateAsClientAsync(
                    TargetHost,
                    clientCertificates,
                    SslProtocols.None, // Let the operating system choose the SSL/TLS version
                    false // No revocation check: additional validation is done on custom validation callback
                ).ConfigureAwait(false);

                // Send the authentication string, which will initiate old remoting on the other side of the SslStream
                await tlsStream.WriteAsync(AuthHeader, ct).ConfigureAwait(false);
                await tlsStream.FlushAsync(ct).ConfigureAwait(false);

                var negotiateStream = new NegotiateStream(tlsStream);
                // Host cam01, for example, gives the SPN ACSService/cam01; uri.Credential supplies
                // the identity.
                await negotiateStream.AuthenticateAsClientAsync(uri.Credential, GenerateServicePrincipalName(uri.Host)).ConfigureAwait(false);
                await negotiateStream.FlushAsync(ct).ConfigureAwait(false);

                // Handshake phase
                await negotiateStream.ReadPacketAsync(ct).ConfigureAwait(false);
                // Two server packets are read before the client identifier is written, and their
                // contents are not inspected here.
                await negotiateStream.ReadPacketAsync(ct).ConfigureAwait(false);
                await negotiateStream.WritePacketAsync("client id"u8.ToArray(), ct).ConfigureAwait(false);

                Log.Debug($"Finished TLS handshake for old client switch {uri}");
                return new ClientSwitchConnection(negotiateStream, client);
            }
        }
        finally
        {
            // Only the linked token source is disposed; on success the client and streams stay
            // open for the returned connection.
            connectCts?.Dispose();
        }
    }

    /// <summary>
    /// Accepts the certificate when the custom validator returns true, or when a name mismatch
    /// alone passes _certificateNameValidator for the endpoint host. SslPolicyErrors.None is only
    /// logged and still goes through the custom validator.
    /// </summary>
    private bool ValidateCertificate(X509Certificate? certificate, X509Chain? chain, SslPolicyErrors sslPolicyErrors, CustomCertificateValidator certificateValidator, DnsEndPoint dnsEndPoint)
    {
        if (sslPolicyErrors == SslPolicyErrors.None)
        {
            Log.Debug("Successfully validated the server certificate");
        }

        // This is an exact equality test, so a name mismatch combined with a chain error skips
        // this branch and falls to the custom validator.
        if (sslPolicyErrors == SslPolicyErrors.RemoteCertificateNameMismatch)
        {
            if (_certificateNameValidator.Validate(certificate!, dnsEndPoint.Host))
            {
                Log.Debug("Validated certificate with remote certificate name mismatch");
                return true;
            }

            Log.Debug("Failed to validate certificate with remote certificate name mismatch");
        }

        if (!certificateValidator.Invoke(certificate!, sslPolicyErrors, chain!, dnsEndPoint))
        {
            Log.Warn("Certificate validation failed  {0} = '{1}'", dnsEndPoint, certificate!.GetCertHashString());
            return false;
        }

        return true;
    }

    private static string GenerateServicePrincipalName(string hostname)
    {
        return $"{SpnServiceName}/{hostname}";
    }
}
