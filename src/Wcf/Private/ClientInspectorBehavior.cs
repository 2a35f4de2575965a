using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace CA.Core.Wcf.Private
{
    /// <summary>
    /// Defines a behavior that will attach inspector on the client side.
    /// </summary>
    class ClientInspectorBehavior : IEndpointBehavior
    {
        private readonly IClientMessageInspector clientMessageInspector;

        /// <summary>
        /// Creates a new instance of <see cref="ClientInspectorBehavior"/>.
        /// </summary>
        public ClientInspectorBehavior(IClientMessageInspector clientMessageInspector)
        {
            this.clientMessageInspector = clientMessageInspector;
        }

        /// <inheritdoc />
        public void Validate(ServiceEndpoint endpoint) { }

        /// <inheritdoc />
        public void AddBindingParameters(ServiceEndpoint endpoint, System.ServiceModel.Channels.BindingParameterCollection bindingParameters) { }

        /// <inheritdoc />
        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher) { }

        /// <inheritdoc />
        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
            clientRuntime.MessageInspectors.Add(clientMessageInspector);
        }
    }
}
