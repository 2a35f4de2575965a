using System.Threading;

namespace CA.Core.Threading
{
    /// <summary>
    /// Bare-bones implementation of ownership token.
    /// </summary>
    public class Token
    {
        private const int TakenValue = 1;
        private const int NotTakenValue = 0;
        private int isTokenTaken;

        /// <summary>
        /// Tries to take the ownership of token.
        /// </summary>
        /// <returns><see langword="true"/> if token was taken; <see langword="false"/> if token had already been taken.</returns>
        public bool TryTake()
        {
            // Atomic exchange: exactly one caller sees the old value 0, so only one concurrent
            // TryTake succeeds.
            return Interlocked.Exchange(ref isTokenTaken, TakenValue) == NotTakenValue;
        }

        /// <summary>
        /// Tries to release the token.
        /// </summary>
        /// <returns><see langword="true"/> if token was released; <see langword="false"/> if token has not been taken.</returns>
        public bool TryRelease()
        {
            // Any caller may release, not just the one that took the token; releasing a free token
            // returns false and changes nothing.
            return Interlocked.Exchange(ref isTokenTaken, NotTakenValue) == TakenValue;
        }
    }
}
