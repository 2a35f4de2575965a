// Stand-in for the outside Telvonex.Core.System.Exceptions.FatalExceptionEventArgs: the fatal exception
// that ExceptionExtensions.FatalExceptionDetected reports.
namespace Telvonex.Core.System.Exceptions
{
    using global::System;

    public class FatalExceptionEventArgs : EventArgs
    {
        public FatalExceptionEventArgs(Exception exception)
        {
            this.Exception = exception;
        }

        public Exception Exception { get; }
    }
}
