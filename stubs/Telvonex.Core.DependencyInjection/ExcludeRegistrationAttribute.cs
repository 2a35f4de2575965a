// Stand-in for the outside Telvonex.Core.DependencyInjection.ExcludeRegistrationAttribute: the class is
// left out when the container is built.
namespace Telvonex.Core.DependencyInjection
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class ExcludeRegistrationAttribute : Attribute
    {
    }
}
