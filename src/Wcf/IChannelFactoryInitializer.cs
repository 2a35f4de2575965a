/*
 * Declares creation of WCF channel factories for a contract type given either at runtime or as a
 * type parameter, and of duplex factories that pass callbacks to a supplied object. Each method
 * takes an address, optional Windows credentials, binding options and an optional client message
 * inspector.
 */
using System;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using Telvonex.Core.Contracts;

namespace CA.Core.Wcf
{
	public interface IChannelFactoryInitializer
	{
		ChannelFactory CreateChannelFactory(Type serviceInterface, string bindingAddress, NetworkCredential credentials, BindingOptions options, 
			IClientMessageInspector clientMessageInspector = null);

		ChannelFactory<T> CreateChannelFactory<T>(string bindingAddress, NetworkCredential credentials, BindingOptions options,
			IClientMessageInspector clientMessageInspector = null);

		DuplexChannelFactory<T> CreateDuplexChannelFactory<T>(string bindingAddress, NetworkCredential credentials, BindingOptions options, object clientCallbackFacade,
			IClientMessageInspector clientMessageInspector = null);

	}
}
