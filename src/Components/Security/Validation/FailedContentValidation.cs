namespace CA.Core.Components.Security.Validation
{
    /// <summary>
    /// Represents a failed validation.
    /// </summary>
    public class FailedContentValidation : IContentValidation
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FailedContentValidation"/> class.
        /// </summary>
        /// <param name="reason">The reason why the validation failed.</param>
        /// <param name="details">Additional optional details about the failure.</param>
        public FailedContentValidation(ContentValidationFailureReason reason, string details)
        {
            // Details are optional and may be null.
            this.Reason = reason;
            this.Details = details;
        }

        /// <inheritdoc />
        public ContentValidationFailureReason Reason { get; }

        /// <inheritdoc />
        public string Details { get; }
    }
}
