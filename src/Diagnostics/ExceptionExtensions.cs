/*
 * Thin wrappers that pass an exception through the Demystify extensions and return either the
 * demystified exception or its string form.
 */
using System.Diagnostics;

namespace CA.Core.Diagnostics;

public static class ExceptionExtensions
{
    public static Exception CleanUp(this Exception exception)
    {
        return exception.Demystify();
    }

    public static string ToStringCleaned(this Exception exception)
    {
        return exception.ToStringDemystified();
    }
}
