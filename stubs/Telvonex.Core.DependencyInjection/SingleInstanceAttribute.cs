// Stand-in for the outside Telvonex.Core.DependencyInjection.SingleInstanceAttribute: the class, or every
// class of the interface, is registered as one shared instance.
namespace Telvonex.Core.DependencyInjection
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, Inherited = false)]
    public sealed class SingleInstanceAttribute : Attribute
    {
    }
}
