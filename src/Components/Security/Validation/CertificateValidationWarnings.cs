using System;

namespace CA.Core.Components.Security.Validation
{
    /// <summary>
    /// Flags: values combine, for example 3 means NotSignedByTelvonex | InvalidChain.
    /// </summary>
    [Flags]
    public enum CertificateValidationWarnings
    {
        None = 0,
        NotSignedByTelvonex = 1 << 0,
        InvalidChain = 1 << 1
    }
}
