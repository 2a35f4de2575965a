// Stand-in for the outside Telvonex.Core.Contracts.Parameter: argument requirements. Each Requires*
// throws ParameterException at once on failure; the calls chain, and OrThrow() ends a chain.
namespace Telvonex.Core.Contracts
{
    public static class Parameter
    {
        public static ParameterRequirements Requires(bool condition, string message = null) => ParameterRequirements.Checked.Requires(condition, message);

        public static ParameterRequirements RequiresNotNull(object value, string name = null) => ParameterRequirements.Checked.RequiresNotNull(value, name);

        public static ParameterRequirements RequiresNotNullOrWhiteSpace(string value, string name = null) => ParameterRequirements.Checked.RequiresNotNullOrWhiteSpace(value, name);
    }
}
