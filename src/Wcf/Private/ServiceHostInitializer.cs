/*
 * Creates and opens WCF service hosts with one endpoint for a contract interface at a given
 * address, either around an existing object or from a service type. Both entry points build the
 * host, make sure a service behavior is configured, and then call BindHost. BindHost adds the
 * endpoint with the binding from IBindingInitializer, changes the object-graph limit and
 * serializer of every operation, and optionally attaches an interceptor. Only then does it open
 * the host. The host is returned already open, and this class keeps no reference to it.
 */
using Telvonex.Core.Contracts;
using Telvonex.Core.Logging;
using CA.Core.DynamicProxy;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace CA.Core.Wcf.Private
{
    /// <summary>
    /// Defines a type that will bind services to addresses.
    /// </summary>
    class ServiceHostInitializer : IServiceHostInitializer
    {
        private readonly IBindingInitializer bindingInitializer;
        private readonly ISerializerBehavior serializerBehavior;
        private readonly IWcfBindingUtility wcfBindingUtility;

        /// <summary>
        /// Creates a new instance of <see cref="ServiceHostInitializer"/>.
        /// </summary>
        public ServiceHostInitializer(IBindingInitializer bindingInitializer, ISerializerBehavior serializerBehavior, IWcfBindingUtility wcfBindingUtility)
        {
            this.bindingInitializer = bindingInitializer;
            this.serializerBehavior = serializerBehavior;
            this.wcfBindingUtility = wcfBindingUtility;
        }

        /// <inheritdoc />
        public ServiceHost BindServiceInstance(object facadeInstance, Type serviceInterface, string bindingAddress, BindingOptions options, Action<IInvocation> interceptor = null)
        {
            Parameter.RequiresNotNull(facadeInstance);
            Parameter.RequiresNotNullOrWhiteSpace(bindingAddress);
            Parameter.RequiresNotNull(options);

            // ServiceHost built around an instance requires the Single instance mode.
            // EnsureServiceBehaviorAttribute sets that mode when the type has no attribute of its
            // own.
            var serviceHost = new ServiceHost(facadeInstance, new[] { new Uri(bindingAddress) });

            // This must run before BindHost, because BindHost opens the host and the behavior
            // settings are read during Open.
            EnsureServiceBehaviorAttribute(serviceHost, facadeInstance.GetType());
            BindHost(serviceHost, serviceInterface, bindingAddress, options, interceptor);

            return serviceHost;
        }

        /// <summary>
        /// Binds the service type for a particular address and that way grant an interface.
        /// </summary>
        /// <param name="facadeType">The instance of of <see cref="Type"/> that will be used to bind.</param>
        /// <param name="serviceInterface">The published interface by <paramref name="facadeType"/>.</param>
        /// <param name="bindingAddress">The address to which it will be bound.</param>
        public ServiceHost BindServiceType(Type facadeType, Type serviceInterface, string bindingAddress, BindingOptions options, Action<IInvocation> interceptor = null)
        {
            Parameter.RequiresNotNullOrWhiteSpace(bindingAddress);
            Parameter.RequiresNotNull(options);

            // The host receives the type, not an instance, so no service object is passed in here.
            var serviceHost = new AutofacProviderServiceHost(facadeType, new[] { new Uri(bindingAddress) });

            EnsureServiceBehaviorAttribute(serviceHost, facadeType);
            BindHost(serviceHost, serviceInterface, bindingAddress, options, interceptor);

            return serviceHost;
        }

        private void BindHost(ServiceHost serviceHost, Type serviceInterface, string bindingAddress, BindingOptions options, Action<IInvocation> interceptor)
        {
            Log.Debug("Bind {0} as {1}", serviceInterface, bindingAddress);

            // The handler only logs the contract. A faulted host is not reopened or replaced here.
            serviceHost.Faulted += (s, e) => OnFaulted(serviceInterface);

            // Define an endpoint
            serviceHost.AddServiceEndpoint(
                serviceInterface,
                bindingInitializer.InitializeBinding(options),
                serviceInterface.Name);

            // Every endpoint in the host description is visited, including the one just added.
            foreach (var currentEndPoint in serviceHost.Description.Endpoints)
            {
                wcfBindingUtility.ChangeMaxItemsInObjectGraph(currentEndPoint.Contract.Operations, options.SerializerMaxItemsInObjectGraph);

                // This runs on the same operations as the limit above, so both changes are in
                // place before Open.
                AddCustomSerialization(currentEndPoint.Contract.Operations);

                // Without an interceptor, the operations keep their default invocation.
                if (interceptor != null)
                {
                    AddInterceptor(currentEndPoint, interceptor);
                }
            }

            // Start it
            try
            {
                // All endpoints and behaviors must be in place before this call, since Open builds
                // the runtime from the description.
                serviceHost.Open();
            }
            catch (AddressAlreadyInUseException)
            {
                Log.Error("Could not bind {0}. Address already in use. Is the server already running?", serviceInterface);
                // A bare throw keeps the original exception and stack for the caller. The log only
                // adds the contract name.
                throw;
            }

            Log.Debug("Successfully bound type {0} as {1}.", serviceInterface, bindingAddress);
        }

        /// <summary>
        /// Defaults are applied only when the type has no ServiceBehaviorAttribute. An attribute on
        /// the class keeps all its own settings, and none of the three values below is forced on
        /// it.
        /// </summary>
        private static void EnsureServiceBehaviorAttribute(ServiceHost serviceHost, Type facadeType)
        {
            if (!HasServiceBehaviorAttribute(facadeType))
            {
                // An existing behavior in the description is reused. A new one is added only when
                // none is found.
                var serviceBehavior = serviceHost.Description.Behaviors.Find<ServiceBehaviorAttribute>();

                if (serviceBehavior == null)
                {
                    serviceBehavior = new ServiceBehaviorAttribute();
                    serviceHost.Description.Behaviors.Add(serviceBehavior);
                }

                // One shared instance serves every call. With Multiple concurrency, calls run on
                // it at the same time, so the service class must guard its own state.
                serviceBehavior.InstanceContextMode = InstanceContextMode.Single;
                // Exception details are sent to clients inside faults.
                serviceBehavior.IncludeExceptionDetailInFaults = true;
                serviceBehavior.ConcurrencyMode = ConcurrencyMode.Multiple;
            }
        }

        private static bool HasServiceBehaviorAttribute(Type typeObj)
        {
            // Any ServiceBehaviorAttribute counts, whatever its settings are.
            return typeObj.GetCustomAttributes(true).OfType<ServiceBehaviorAttribute>().Any();
        }

        /// <summary>
        /// Operations without a DataContractSerializerOperationBehavior, such as those using
        /// another serializer, are left unchanged.
        /// </summary>
        private void AddCustomSerialization(IEnumerable<OperationDescription> operations)
        {
            foreach (var currentOp in operations)
            {
                var dataContractBehavior = currentOp.Behaviors.Find<DataContractSerializerOperationBehavior>();

                if (dataContractBehavior != null)
                {
                    // Both values come from the one injected ISerializerBehavior, so every
                    // operation on every host gets the same surrogate and resolver.
                    dataContractBehavior.DataContractSurrogate = serializerBehavior.DataContractSurrogate;
                    dataContractBehavior.DataContractResolver = serializerBehavior.DataContractResolver;
                }
            }
        }

        private static void AddInterceptor(ServiceEndpoint endPoint, Action<IInvocation> interceptor)
        {
            foreach (var currentOp in endPoint.Contract.Operations)
            {
                // Each operation gets its own behavior instance. It carries the contract type,
                // that operation's synchronous method and the shared interceptor delegate.
                currentOp.Behaviors.Add(new OperationInterceptorBehavior(endPoint.Contract.ContractType, currentOp.SyncMethod, interceptor));
            }
        }

        private static void OnFaulted(Type serviceInterface)
        {
            // This runs from the Faulted handler registered in BindHost, with the contract
            // captured at that time.
            Log.Error("Service host for {0} faulted.", serviceInterface);
        }
    }
}
