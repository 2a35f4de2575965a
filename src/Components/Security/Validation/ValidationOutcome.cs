/*
 * Three validation outcomes: success, success with errors, or failure.
 */
namespace CA.Core.Components.Security.Validation
{
    public enum ValidationOutcome
    {
        Success,
        SuccessWithErrors,
        Fail
    }
}
