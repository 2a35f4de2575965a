namespace CA.Core.Diagnostics
{
    using System;

    /// <summary>
    /// Exception thrown when a System Snapshot is not correctly created.
    /// </summary>
    public class SaveRegistryException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SaveRegistryException"/> class.
        /// </summary>
        /// <param name="message">Exception details.</param>
        public SaveRegistryException(string message)
            : base(message)
        {
        }
    }
}
