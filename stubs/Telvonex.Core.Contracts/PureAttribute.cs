// Stand-in for the outside Telvonex.Core.Contracts.PureAttribute: marks a method without side effects.
namespace Telvonex.Core.Contracts
{
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property, Inherited = false)]
    public sealed class PureAttribute : Attribute
    {
    }
}
