/*
 * Raised by PerformanceMonitor when a counter cannot be created; the constructors only forward the
 * message and inner exception to Exception.
 */
namespace CA.Core.Diagnostics;

[Serializable]
public class DiagnosticsException : Exception
{
    public DiagnosticsException()
    {
    }

    public DiagnosticsException(string message)
        : base(message)
    {
    }

    public DiagnosticsException(string message, Exception inner)
        : base(message, inner)
    {
    }
}
