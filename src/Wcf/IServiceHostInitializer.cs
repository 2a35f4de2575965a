using System;
using System.ServiceModel;

namespace CA.Core.Wcf
{
    using CA.Core.DynamicProxy;

    /// <summary>
    /// Defines a type that will bind types to addresses on a server for client to connect.
    /// </summary>
    public interface IServiceHostInitializer
    {
        /// <summary>
        /// Binds the instance of a service publishing <paramref name="serviceInterface"/>.
        /// </summary>
        ServiceHost BindServiceInstance(object facadeInstance, Type serviceInterface, string bindingAddress, BindingOptions options, Action<IInvocation> interceptor = null);

        /// <summary>
        /// Binds the service type for a particular address and that way grant an interface.
        /// </summary>
        /// <param name="facadeType">The instance of of <see cref="Type"/> that will be used to bind.</param>
        /// <param name="serviceInterface">The published interface by <paramref name="facadeType"/>.</param>
        /// <param name="bindingAddress">The address to which it will be bound.</param>
        ServiceHost BindServiceType(Type facadeType, Type serviceInterface, string bindingAddress, BindingOptions options, Action<IInvocation> interceptor = null);
    }
}
