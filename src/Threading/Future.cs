using System;
using JetBrains.Annotations;

namespace CA.Core.Threading
{
    /// <summary>
    /// Future.
    /// </summary>
    /// <typeparam name="TResult">The type of the result.</typeparam>
    [Obsolete("Use Task<TResult> instead.")]
    public class Future<TResult> : FutureBase<TResult>
    {
        /// <summary>
        /// Executed once on the background thread that Start launches from the constructor.
        /// </summary>
        private readonly Func<TResult> caller;

        /// <summary>
        /// Initializes a new instance of the <see cref="Future{TResult}" /> class.
        /// </summary>
        /// <param name="caller">The caller.</param>
        /// <exception cref="System.ArgumentNullException">Thrown when 'caller' is a null reference.</exception>
        public Future([NotNull] Func<TResult> caller)
        {
            if (caller == null)
            {
                throw new ArgumentNullException(nameof(caller));
            }

            this.caller = caller;

            // Work begins immediately on construction, so caller may run before the constructor
            // returns to the creator.
            Start();
        }

        /// <summary>
        /// Does the work.
        /// </summary>
        /// <returns>The result.</returns>
        protected override TResult DoWork()
        {
            return caller();
        }
    }
}
