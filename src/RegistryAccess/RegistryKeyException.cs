using System;

namespace CA.Core.RegistryAccess
{
    /// <summary>
    /// Thrown when a registry key cannot be opened or created.
    /// </summary>
    public class RegistryKeyException : Exception
    {
        public RegistryKeyException()
        {

        }

        public RegistryKeyException(string message)
            : base(message)
        {

        }

        public RegistryKeyException(string message, Exception inner)
            : base(message, inner)
        {

        }
    }
}
