namespace CA.Core.Components.Security.Validation
{    
    /// <summary>
    /// Represents a successful validation.
    /// </summary>
    public class SuccessfulContentValidation : IContentValidation
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SuccessfulContentValidation"/> class.
        /// </summary>
        /// <param name="warnings">The validation warnings.</param>
        public SuccessfulContentValidation(CertificateValidationWarnings warnings)
        {
            // Warnings are non-blocking and do not change the fact that validation succeeded.
            Warnings = warnings;
        }

        /// <inheritdoc />
        public CertificateValidationWarnings Warnings { get; }
    }
}
