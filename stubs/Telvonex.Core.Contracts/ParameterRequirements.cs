// Stand-in for the chain that the outside Telvonex.Core.Contracts.Parameter returns: more requirements,
// each checked at once, and OrThrow() that ends the chain.
namespace Telvonex.Core.Contracts
{
    public sealed class ParameterRequirements
    {
        internal static readonly ParameterRequirements Checked = new ParameterRequirements();

        public ParameterRequirements Requires(bool condition, string message = null)
        {
            if (!condition)
            {
                throw new ParameterException(message ?? "Parameter requirement failed");
            }

            return this;
        }

        public ParameterRequirements RequiresNotNull(object value, string name = null)
        {
            if (value == null)
            {
                throw new ParameterException("Parameter must not be null", name);
            }

            return this;
        }

        public ParameterRequirements RequiresNotNullOrWhiteSpace(string value, string name = null)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                throw new ParameterException("Parameter must not be null or white space", name);
            }

            return this;
        }

        public void OrThrow()
        {
        }
    }
}
