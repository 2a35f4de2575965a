namespace CA.Core.Components.Security.Validation
{
    /// <summary>
    /// Result of <see cref="CA.Core.Components.Security.Validation.ICertificateValidator.Validate"/> that that holds information about the validation result and optional warnings.
    /// </summary>
    public class CertificateValidationResult
    {
        /// <summary>
        /// The constructor is private, so results are created only through Success and Fail,
        /// keeping the success flag and the reason consistent.
        /// </summary>
        private CertificateValidationResult(
            CertificateValidationWarnings warnings,
            ContentValidationFailureReason reason,
            string errorDetails,
            bool isSuccessful)
        {
            this.Warnings = warnings;
            this.Reason = reason;
            this.ErrorDetails = errorDetails;
            this.IsSuccessful = isSuccessful;
        }

        /// <summary>
        /// Gets optional (non-blocking) warning details about the certificates chain.
        /// </summary>
        public CertificateValidationWarnings Warnings { get; }

        /// <summary>
        /// Gets a value indicating the reason why the certificate validation failed.
        /// </summary>
        public ContentValidationFailureReason Reason { get; }

        /// <summary>
        /// Gets a potential error message related to the certificate validation failure.
        /// </summary>
        public string ErrorDetails { get; }

        /// <summary>
        /// Gets a value indicating whether the validation succeeded.
        /// </summary>
        public bool IsSuccessful { get; }

        /// <summary>
        /// Create <see cref="CertificateValidationResult"/> representing a successful certificate chain validation.
        /// </summary>
        /// <param name="warningsFlag">Optional warning details. Use <see cref="CertificateValidationWarnings.None"/> when no warnings</param>
        /// <returns><see cref="CertificateValidationResult"/> indicating a successful certificate chain validation</returns>
        public static CertificateValidationResult Success(CertificateValidationWarnings warningsFlag)
        {
            // A success always carries reason None and empty error details, plus whatever warnings
            // were passed in.
            return new CertificateValidationResult(
                warningsFlag,
                ContentValidationFailureReason.None,
                string.Empty,
                true);
        }

        /// <summary>
        /// Create <see cref="CertificateValidationResult"/> representing a failed certificate chain validation.
        /// </summary>
        /// <param name="failureReason">Reason for the failure</param>
        /// <param name="errorDetails">Optional details about the error</param>
        /// <returns><see cref="CertificateValidationResult"/> indicating a failed certificate chain validation</returns>
        public static CertificateValidationResult Fail(ContentValidationFailureReason failureReason, string errorDetails)
        {
            // A failure always has no warnings and IsSuccessful set to false; the details may be
            // null.
            return new CertificateValidationResult(
                CertificateValidationWarnings.None,
                failureReason,
                errorDetails,
                false);
        }
    }
}
