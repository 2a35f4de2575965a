using System;

namespace CA.Core.Components
{
    /// <summary>
    /// To be thrown when something goes wrong when processing a component from the ZIP file.
    /// </summary>
    public class FaultedComponentInstallationException : Exception
    {
        /// <summary>
        /// FaultedComponentInstallationException with message.
        /// </summary>
        public FaultedComponentInstallationException(string message) : base(message, null)
        {
        }

        /// <summary>
        /// FaultedComponentInstallationException with message and inner exception.
        /// </summary>
        public FaultedComponentInstallationException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
