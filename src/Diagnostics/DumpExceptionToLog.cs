namespace CA.Core.Diagnostics;

/// <summary>
/// Handed to a custom unhandled-exception handler: writes the exception to the log, as fatal or as
/// an error.
/// </summary>
public delegate void DumpExceptionToLog(bool logAsFatal);
