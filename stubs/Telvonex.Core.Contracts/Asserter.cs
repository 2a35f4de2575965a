// Stand-in for the outside Telvonex.Core.Contracts.Asserter: internal-state checks. Requires throws at
// once when its condition fails; FailException returns the exception for the caller to throw.
using System.Globalization;

namespace Telvonex.Core.Contracts
{
    public static class Asserter
    {
        public static void Requires(bool condition, string message = null)
        {
            if (!condition)
            {
                throw FailException(message ?? "Assertion failed");
            }
        }

        public static Exception FailException(string message, params object[] args)
        {
            return new InvalidOperationException(
                args == null || args.Length == 0 ? message : string.Format(CultureInfo.InvariantCulture, message, args));
        }
    }
}
