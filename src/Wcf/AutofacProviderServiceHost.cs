/*
 * Hosts a WCF service whose instances come from ServiceResolver rather than being created by WCF
 * itself. When the host opens, it adds a service behavior that walks the channel dispatchers. For
 * each endpoint whose contract the service type implements, it installs an instance provider that
 * resolves the service type and disposes released instances. For singleton services it also sets a
 * new InstanceContext on each matching dispatch runtime.
 */
namespace CA.Core.Wcf
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.ServiceModel.Description;
    using System.ServiceModel.Dispatcher;

    using Telvonex.DependencyInjection;

    /// <summary>
    /// Service host that resolves WCF service instances from the service resolver.
    /// </summary>
    public class AutofacProviderServiceHost : ServiceHost
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AutofacProviderServiceHost"/> class.
        /// </summary>
        /// <param name="serviceType"><see cref="Type"/> of the service.</param>
        /// <param name="baseAddresses">An array that contains a collection of type <see cref="Uri"/> that represents one or more base addresses for this <see cref="ServiceHostBase"/>.</param>
        public AutofacProviderServiceHost(Type serviceType, params Uri[] baseAddresses)
            : base(serviceType, baseAddresses)
        {
        }

        /// <summary>
        /// Overrides the default implementation to provide the instance provider.
        /// </summary>
        protected override void OnOpening()
        {
            // The behavior is added before base.OnOpening so that it is already in the description
            // when the base opening steps run.
            this.Description.Behaviors.Add(new AutofacInstanceProviderBehavior());
            base.OnOpening();
        }

        private class AutofacInstanceProviderBehavior : IServiceBehavior
        {
            public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
            {
                // Maps contract name to contract type. If two endpoints share a contract name, the
                // later one overwrites the earlier, which does no harm because only the keys are
                // read below.
                var contracts = new Dictionary<string, Type>();

                var serviceBehavior = serviceDescription.Behaviors.Find<ServiceBehaviorAttribute>();
                // A missing ServiceBehaviorAttribute counts as singleton;
                // InstanceContextMode.PerCall, for example, gives false, and then no singleton
                // context is set.
                bool singleton = serviceBehavior == null || serviceBehavior.InstanceContextMode == InstanceContextMode.Single;

                foreach (ServiceEndpoint endpoint in serviceDescription.Endpoints)
                {
                    // Endpoints whose contract the service type does not implement are left out,
                    // so their dispatchers keep WCF's default instance handling.
                    if (endpoint.Contract.ContractType.IsAssignableFrom(serviceDescription.ServiceType))
                    {
                        contracts[endpoint.Contract.Name] = endpoint.Contract.ContractType;
                    }
                }

                foreach (ChannelDispatcherBase channelDispatcherBase in serviceHostBase.ChannelDispatchers)
                {
                    // Dispatchers of any other kind have no endpoints to configure here and are
                    // skipped.
                    ChannelDispatcher channelDispatcher = channelDispatcherBase as ChannelDispatcher;
                    if (channelDispatcher != null)
                    {
                        foreach (EndpointDispatcher endpointDispatcher in channelDispatcher.Endpoints)
                        {
                            // Matching is by contract name only, against the names collected
                            // above.
                            if (contracts.ContainsKey(endpointDispatcher.ContractName))
                            {
                                if (singleton)
                                {
                                    endpointDispatcher.DispatchRuntime.SingletonInstanceContext = new InstanceContext(serviceHostBase);
                                }

                                // Each matching endpoint gets its own provider, but all of them
                                // resolve the same service type.
                                endpointDispatcher.DispatchRuntime.InstanceProvider = new AutofacInstanceProvider(serviceDescription.ServiceType);
                            }
                        }
                    }
                }
            }

            public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase) { }

            public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters) { }

            private class AutofacInstanceProvider : IInstanceProvider
            {
                private readonly Type serviceType;

                public AutofacInstanceProvider(Type serviceType)
                {
                    this.serviceType = serviceType;
                }

                public object GetInstance(InstanceContext instanceContext) =>
                    this.GetInstance(instanceContext, null);

                /// <summary>
                /// The message is not used, so both overloads give the same result: whatever
                /// ServiceResolver returns for the service type at that moment.
                /// </summary>
                public object GetInstance(InstanceContext instanceContext, Message message) =>
                    ServiceResolver.Resolve(this.serviceType);

                public void ReleaseInstance(InstanceContext instanceContext, object instance)
                {
                    // Only instances implementing IDisposable are disposed; any others are simply
                    // dropped.
                    if (instance is IDisposable disposable)
                    {
                        disposable.Dispose();
                    }
                }
            }
        }
    }
}
