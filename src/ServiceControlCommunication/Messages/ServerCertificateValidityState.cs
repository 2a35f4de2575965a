/*
 * Names the four validity states a server certificate can be in.
 */
namespace CA.Core.ServiceControlCommunication.Messages
{
    public enum ServerCertificateValidityState
    {
        Ok,
        Expired,
        ExpiresSoon,
        NotYetValid
    }
}
