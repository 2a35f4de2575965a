/*
 * Wraps access-denied, permission and I/O failures from registry reads, writes and deletes,
 * keeping the original exception as the inner one.
 */
using System;

namespace CA.Core.RegistryAccess
{
    public class RegistryAccessException : Exception
    {
        public RegistryAccessException()
        {

        }

        public RegistryAccessException(string message)
            : base(message)
        {

        }

        public RegistryAccessException(string message, Exception inner)
            : base(message, inner)
        {

        }
    }
}
