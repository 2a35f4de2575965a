/*
 * Names why content validation failed, with None for no failure and Unknown as a catch-all.
 */
namespace CA.Core.Components.Security.Validation
{
    public enum ContentValidationFailureReason
    {
        None,
        MissingComponentZipFile,
        MissingSignature,
        MissingCertificate,
        InvalidChain,
        MissingPublicKey,
        SignatureVerificationFailed,
        Unknown
    }
}
