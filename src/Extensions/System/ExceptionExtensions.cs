/*
 * Passes an exception through Demystify and returns that call's result.
 */
using System;
using System.Diagnostics;

namespace CA.Core.Extensions.System
{
    public static class ExceptionExtensions
    {
        public static Exception Cleanup(this Exception exception)
        {
            return exception.Demystify();
        }
    }
}
