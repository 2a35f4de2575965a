namespace CA.Core.ServiceControlCommunication.Messages
{
    /// <summary>
    /// The outcome of a certificate authority health check.
    /// </summary>
    public enum CertificateAuthorityValidationStatus
    {
        Ok,
        Missing,
        Expired,
        ExpiresSoon,
        NotTrusted
    }
}
