// Stand-in for the outside Telvonex.Remoting.Client.RemoteUri: the address of a remoting server (host and
// port), the credential to sign in with and the caller's certificate check.
using System.Globalization;
using System.Net;

namespace Telvonex.Remoting.Client
{
    public class RemoteUri
    {
        public RemoteUri(string host, int port, NetworkCredential credential, CustomCertificateValidator customCertificateValidator)
        {
            Host = host;
            Port = port;
            Credential = credential;
            CustomCertificateValidator = customCertificateValidator;
        }

        public string Host { get; }

        public int Port { get; }

        public NetworkCredential Credential { get; }

        public CustomCertificateValidator CustomCertificateValidator { get; }

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0}:{1}", Host, Port);
    }
}
