/*
 * Thrown when a registry value exists but has the wrong type, or holds a boolean other than 0 or
 * 1. The defaulting getters catch it and return their fallback.
 */
using System;

namespace CA.Core.RegistryAccess
{
    public class InvalidRegistryValueException : Exception
    {
        public InvalidRegistryValueException()
        {

        }

        public InvalidRegistryValueException(string message)
            : base(message)
        {

        }

        public InvalidRegistryValueException(string message, Exception inner)
            : base(message, inner)
        {

        }
    }
}
