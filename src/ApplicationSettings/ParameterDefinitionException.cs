/*
 * Exception for parameter definition errors: a name added twice to a namespace, or a read of a
 * name a namespace lacks. It carries only a message and an optional inner exception.
 */
using System;
using System.Runtime.Serialization;

namespace CA.Core.ApplicationSettings
{
    [Serializable]
    public class ParameterDefinitionException : Exception
    {
        public ParameterDefinitionException()
        {
        }

        public ParameterDefinitionException(string message)
            : base(message)
        {
        }

        public ParameterDefinitionException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Serialization constructor, which works with the [Serializable] attribute so the
        /// exception can be rebuilt from serialized data.
        /// </summary>
        protected ParameterDefinitionException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
