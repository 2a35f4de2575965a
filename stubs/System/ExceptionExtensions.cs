// Stand-in for the outside System.ExceptionExtensions (IsNotFatal and friends) that the callers use
// in exception filters and rethrows.
namespace System
{
    using System.Reflection;
    using System.Threading;

    using Telvonex.Core.System.Exceptions;

    public static class ExceptionExtensions
    {
        /// <summary>Raised when an exception filter meets an exception the process cannot recover from.</summary>
        public static event EventHandler<FatalExceptionEventArgs> FatalExceptionDetected;

        /// <summary>False for exceptions that leave the process in an undefined state.</summary>
        public static bool IsNotFatal(this Exception exception)
        {
            if (!IsFatal(exception))
            {
                return true;
            }

            FatalExceptionDetected?.Invoke(null, new FatalExceptionEventArgs(exception));
            return false;
        }

        /// <summary>Keeps the exception's own stack trace when it is thrown again.</summary>
        public static Exception PreserveStackTrace(this Exception exception)
        {
            typeof(Exception)
                .GetMethod("InternalPreserveStackTrace", BindingFlags.Instance | BindingFlags.NonPublic)
                ?.Invoke(exception, null);
            return exception;
        }

        private static bool IsFatal(Exception exception)
        {
            for (var current = exception; current != null; current = current.InnerException)
            {
                if (current is OutOfMemoryException
                    || current is StackOverflowException
                    || current is ThreadAbortException
                    || current is AccessViolationException
                    || current is InvalidProgramException
                    || current is BadImageFormatException
                    || current is AppDomainUnloadedException
                    || current is CannotUnloadAppDomainException
                    || current is System.Runtime.InteropServices.SEHException)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
