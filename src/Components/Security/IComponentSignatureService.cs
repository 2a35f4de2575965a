/*
 * Checks a component's trust chain, verifies a signature over a stream with an RSA public key, and
 * validates whole component content. The intermediate certificate is marked CanBeNull, so the
 * trust check is called with only a leaf certificate when there is none.
 */
using System.IO;
using JetBrains.Annotations;
using Org.BouncyCastle.Crypto.Parameters;

using System.Security.Cryptography.X509Certificates;
using CA.Core.Components.Security.Validation;

namespace CA.Core.Components.Security
{
    public interface IComponentSignatureService
    {
        CertificateValidationResult IsTrustedCertificate(X509Certificate2 leafCertificate, [CanBeNull] X509Certificate2 intermediateCertificate);
        bool HasExpectedSignature(byte[] expectedSignature, Stream contentToVerify, RsaKeyParameters publicKey);
        IContentValidation ValidateComponentContent(IComponentContent componentContent);
    }
}
