using System;

namespace CA.Core.Firmware
{
    /// <summary>
    /// Thrown when a firmware file holds no hardware id or version that can be read.
    /// </summary>
    public class UnrecognizedFormatException : Exception
    {
        public UnrecognizedFormatException(string message)
            : base(message)
        {
        }
    }
}
