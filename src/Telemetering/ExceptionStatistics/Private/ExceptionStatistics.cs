using CA.Core.Diagnostics;
using System;
using System.Threading;

namespace CA.Core.Telemetering.ExceptionStatistics.Private
{
    /// <summary>
    /// Holds the statistics for a certain exception.
    /// </summary>
    internal class ExceptionStatistics
    {
        /// <summary>
        /// A new entry starts at 1. Later hits go through Interlocked, so concurrent increments are
        /// not lost.
        /// </summary>
        private int occurrences;

        /// <summary>
        /// Initializes a new instance of the <see cref="ExceptionStatistics" /> class.
        /// </summary>
        /// <param name="exception">The reported exception.</param>
        /// <param name="problemId">The problem id of the reported exception.</param>
        /// <param name="method">Parameter to know in what method the exception occured.</param>
        public ExceptionStatistics(Exception exception, int problemId, string method)
        {
            Exception = exception;
            ProblemId = problemId;
            // A null method is stored as empty, so the reported property is never null.
            Method = method ?? string.Empty;
            occurrences = 1;
        }

        /// <summary>
        /// Gets the name of the method the exception occured in.
        /// </summary>
        /// <value>
        /// Value as string.
        /// </value>
        public string Method { get; }

        /// <summary>
        /// Gets the problem id of an exception.
        /// </summary>
        /// <value>
        /// Problem id of an exception as integer.
        /// </value>
        public int ProblemId { get; }


        /// <summary>
        /// Gets the exception the statistics belong to.
        /// </summary>
        /// <value>
        /// Exception the statistics belong to.
        /// </value>
        public Exception Exception { get; }

        /// <summary>
        /// Gets the exception error message.
        /// </summary>
        public string Message => Exception.Message;

        /// <summary>
        /// Gets the exception call stack.
        /// </summary>
        public string StackTrace => Exception.ToStringCleaned();

        /// <summary>
        /// Gets the exception occurrence's count.
        /// </summary>
        public int Occurrences => occurrences;

        /// <summary>
        /// Increase exception count.
        /// </summary>
        public void IncreaseCount()
        {
            Interlocked.Increment(ref occurrences);
        }
    }
}
