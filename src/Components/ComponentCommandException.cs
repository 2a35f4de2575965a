using System;

namespace CA.Core.Components
{
    /// <summary>
    /// Exception thrown when an error occurs when executing a <see cref="ComponentCommand"/> or a timeout happens.
    /// </summary>
    public class ComponentCommandException : Exception
    {
        public ComponentCommandException(int exitCode, string message, string standardError, bool canceled, bool timedOut)
            : base(message)
        {
            this.ExitCode = exitCode;
            this.StandardError = standardError;
            this.Canceled = canceled;
            this.TimedOut = timedOut;
            // Terminated is derived, and true whenever the command was canceled or timed out, even
            // with a zero exit code.
            this.Terminated = canceled || timedOut;
        }

        /// <summary>
        /// The exit code of the command.
        /// </summary>
        public int ExitCode { get; }

        /// <summary>
        /// The received std error of the failed command.
        /// </summary>
        public string StandardError { get; }

        /// <summary>
        /// A boolean field indicating whether the execution was terminated.
        /// </summary>
        public bool Terminated { get; }

        /// <summary>
        /// A boolean field indicating whether the execution was terminated (gracefully) using a cancellation token.
        /// </summary>
        public bool Canceled { get; }

        /// <summary>
        /// A boolean field indicating whether the execution was terminated due to a timeout.
        /// </summary>
        public bool TimedOut { get; }
    }
}
