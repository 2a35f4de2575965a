// Stand-in for the outside Telvonex.Core.Contracts.ParameterException: a failed parameter requirement.
namespace Telvonex.Core.Contracts
{
    public class ParameterException : ArgumentException
    {
        public ParameterException(string message, string paramName = null)
            : base(message, paramName)
        {
        }
    }
}
