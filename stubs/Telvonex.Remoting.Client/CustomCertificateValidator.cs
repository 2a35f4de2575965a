// Stand-in for the outside Telvonex.Remoting.Client.CustomCertificateValidator: the caller's own check of a
// server certificate, which has the final say on whether a remoting connection is trusted.
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace Telvonex.Remoting.Client
{
    public delegate bool CustomCertificateValidator(X509Certificate certificate, SslPolicyErrors sslPolicyErrors, X509Chain chain, DnsEndPoint endPoint);
}
