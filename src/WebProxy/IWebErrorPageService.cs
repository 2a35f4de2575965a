#nullable enable

using Telvonex.Core.DependencyInjection;

namespace CA.Core.WebProxy
{
    /// <summary>
    /// The SingleInstance attribute from Telvonex.Core.DependencyInjection marks this service for
    /// registration as a single shared instance.
    /// </summary>
    [SingleInstance]
    public interface IWebErrorPageService
    {
        /// <summary>
        /// statusCode is a string, which matches the "NNN Reason" text held in the Description
        /// attributes of the error-code enums. The result is raw bytes ready to write to a
        /// connection.
        /// </summary>
        byte[] GenerateErrorResponse(string statusCode, string header, string message);

        /// <summary>
        /// Returns page markup as a string, not a full response. The caller chooses between the
        /// dark and light theme.
        /// </summary>
        string GenerateErrorPage(string header, string message, bool useDarkTheme);
    }
}
