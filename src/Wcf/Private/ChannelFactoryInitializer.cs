/*
 * Builds WCF channel factories in code from an address and binding options. All three public
 * methods validate their inputs and then share CreateServiceEndpoint. That method gets the binding
 * from the binding initializer, reflects the contract description, attaches an optional message
 * inspector, and applies the max-items limit and the serializer surrogate and resolver to each
 * operation. The factory is then built around that endpoint, and Windows credentials are copied
 * onto it when they are passed.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using Telvonex.Core.Contracts;

namespace CA.Core.Wcf.Private
{
	internal class ChannelFactoryInitializer : IChannelFactoryInitializer
	{
		private readonly IBindingInitializer bindingInitializer;
		private readonly ISerializerBehavior serializerBehavior;
		private readonly IWcfBindingUtility wcfBindingUtility;

		public ChannelFactoryInitializer(IBindingInitializer bindingInitializer, ISerializerBehavior serializerBehavior, IWcfBindingUtility wcfBindingUtility)
		{
			this.bindingInitializer = bindingInitializer;
			this.serializerBehavior = serializerBehavior;
			this.wcfBindingUtility = wcfBindingUtility;
		}
			
		/// <summary>
		/// The contract type is known only at runtime here, so the factory is built through
		/// reflection and returned as the non-generic base class.
		/// </summary>
		public ChannelFactory CreateChannelFactory(Type serviceInterface, string bindingAddress, NetworkCredential credentials, BindingOptions options, IClientMessageInspector clientMessageInspector = null)
		{
			Parameter.RequiresNotNull(serviceInterface, "serviceInterface");
			Parameter.RequiresNotNullOrWhiteSpace(bindingAddress, "bindingAddress");
			Parameter.RequiresNotNull(options, "options");

			ServiceEndpoint serviceEndpoint = CreateServiceEndpoint(serviceInterface, bindingAddress, options, clientMessageInspector);

			ChannelFactory factory = CreateGenericChannelFactory(serviceInterface, serviceEndpoint);
			UpdateCredentials(factory, credentials);

			return factory;
		}

		public ChannelFactory<T> CreateChannelFactory<T>(string bindingAddress, NetworkCredential credentials, BindingOptions options, IClientMessageInspector clientMessageInspector = null)
		{
			Parameter.RequiresNotNullOrWhiteSpace(bindingAddress, "bindingAddress");
			Parameter.RequiresNotNull(options, "options");

			ServiceEndpoint serviceEndpoint = CreateServiceEndpoint(typeof(T), bindingAddress, options, clientMessageInspector);

			ChannelFactory<T> factory = new ChannelFactory<T>(serviceEndpoint);
			UpdateCredentials(factory, credentials);

			return factory;
		}

		/// <summary>
		/// The callback object is required because the duplex factory sends calls from the service
		/// to it.
		/// </summary>
		public DuplexChannelFactory<T> CreateDuplexChannelFactory<T>(string bindingAddress, NetworkCredential credentials, BindingOptions options, object clientCallbackFacade, IClientMessageInspector clientMessageInspector = null)
		{
			Parameter.RequiresNotNullOrWhiteSpace(bindingAddress, "bindingAddress");
			Parameter.RequiresNotNull(options, "options");
			Parameter.RequiresNotNull(clientCallbackFacade, "clientCallbackFacade");

			ServiceEndpoint serviceEndpoint = CreateServiceEndpoint(typeof(T), bindingAddress, options, clientMessageInspector);

			DuplexChannelFactory<T> factory = new DuplexChannelFactory<T>(clientCallbackFacade, serviceEndpoint);
			UpdateCredentials(factory, credentials);

			return factory;
		}

		ServiceEndpoint CreateServiceEndpoint(Type serviceInterface, string bindingAddress, BindingOptions options, IClientMessageInspector clientMessageInspector)
		{
			System.ServiceModel.Channels.Binding binding = bindingInitializer.InitializeBinding(options);

			// GetContract reads the service contract attributes of the interface; a type that is
			// not a service contract makes it throw InvalidOperationException.
			ContractDescription contractDescription = ContractDescription.GetContract(serviceInterface);

			ServiceEndpoint serviceEndpoint = new ServiceEndpoint(contractDescription, binding, new EndpointAddress(bindingAddress));
			
			// The inspector is attached only when one is given, wrapped in ClientInspectorBehavior
			// and added to the endpoint's behaviors.
			if (clientMessageInspector != null)
				serviceEndpoint.Behaviors.Add(new ClientInspectorBehavior(clientMessageInspector));

			// Both steps edit the operation behaviors of the contract that any factory built from
			// this endpoint will use.
			wcfBindingUtility.ChangeMaxItemsInObjectGraph(serviceEndpoint.Contract.Operations, options.SerializerMaxItemsInObjectGraph);
			AddCustomSerializerBehaviour(serviceEndpoint.Contract.Operations);
			return serviceEndpoint;
		}

		void AddCustomSerializerBehaviour(IEnumerable<OperationDescription> operations)
		{
			foreach (OperationDescription operation in operations)
			{
				DataContractSerializerOperationBehavior dcsOperationBehavior = 
					operation.Behaviors.Find<DataContractSerializerOperationBehavior>();

				// Operations that carry no DataContractSerializerOperationBehavior, for example
				// ones using XmlSerializer, are left unchanged.
				if (dcsOperationBehavior!=null)
				{
					dcsOperationBehavior.DataContractSurrogate = serializerBehavior.DataContractSurrogate;
                    dcsOperationBehavior.DataContractResolver = serializerBehavior.DataContractResolver;
				}
			}
		}

		static void UpdateCredentials(ChannelFactory factory, NetworkCredential credentials)
		{
			// With null credentials the factory keeps its default Windows client credential.
			if (credentials != null)
			{
				// http://community.jboss.org/thread/92428?start=0&tstart=0
				factory.Credentials.Windows.ClientCredential.UserName = credentials.UserName;
				factory.Credentials.Windows.ClientCredential.Password = credentials.Password;
				factory.Credentials.Windows.ClientCredential.Domain = credentials.Domain;
			}
		}

		/// <summary>
		/// The open ChannelFactory&lt;&gt; is closed over the runtime type and built with its
		/// endpoint constructor; for example, IFoo gives ChannelFactory&lt;IFoo&gt;(endpoint).
		/// </summary>
		static ChannelFactory CreateGenericChannelFactory(Type serviceInterface, ServiceEndpoint serviceEndpoint)
		{
			Type channelFactory = typeof(ChannelFactory<>);
			Type genericChannelFactory = channelFactory.MakeGenericType(serviceInterface);

			return (ChannelFactory)Activator.CreateInstance(genericChannelFactory, serviceEndpoint);
		}
	}
}
