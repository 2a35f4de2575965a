namespace CA.Core.Threading
{
    using System;

    /// <summary>
    /// Event args with a T argument.
    /// </summary>
    /// <typeparam name="T">The type of downstream event args data.</typeparam>
    public class EventArgs<T> : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the EventArgs class.
        /// </summary>
        /// <param name="data">The event data.</param>
        public EventArgs(T data)
        {
            // Data is set once here and cannot be changed afterwards.
            this.Data = data;
        }

        /// <summary>
        /// The event data.
        /// </summary>
        public T Data
        {
            get; private set;
        }
    }
}
