/*
 * Builds the WCF Binding for a service host from BindingOptions, with the protocol type choosing
 * between a NetTcpBinding and a WSHttpBinding. Both use message security, reliable sessions and an
 * Int32.MaxValue limit on received messages. Reader quotas are copied straight from the options.
 * Each timeout is set only when its option has a value, so null keeps the WCF default. Each
 * standard binding is then wrapped in a CustomBinding, so the utility can change the maximum clock
 * skew on its security elements before the binding is returned.
 */
using Telvonex.Core.Contracts;
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace CA.Core.Wcf.Private
{
    /// <summary>
    /// Defines a type that will define the binding to use for <see cref="ServiceHostInitializer"/>.
    /// </summary>
    class BindingInitializer : IBindingInitializer
    {
        /// <summary>
        /// With message security, each message is signed and encrypted on its own rather than
        /// relying on the transport.
        /// </summary>
        private const SecurityMode DefaultSecurityMode = SecurityMode.Message;
        /// <summary>
        /// Only the HTTP binding uses this encoding. The TCP binding keeps its own binary encoding.
        /// </summary>
        private const WSMessageEncoding DefaultMessageEncoding = WSMessageEncoding.Mtom;
        /// <summary>
        /// Message size is effectively unlimited. Only array length and depth are limited, and
        /// those come from the options.
        /// </summary>
        private const int DefaultMaxReceivedMessageSize = Int32.MaxValue;
        private const bool IsReliableSessionEnabled = true;
        private readonly IWcfBindingUtility wcfBindingUtility;

        /// <summary>
        /// Creates a new instance of <see cref="BindingInitializer"/>.
        /// </summary>
        public BindingInitializer(IWcfBindingUtility wcfBindingUtility)
        {
            this.wcfBindingUtility = wcfBindingUtility;
        }

        /// <inheritdoc />
        public Binding InitializeBinding(BindingOptions options)
        {
            // Any value other than Http or Tcp, such as an integer cast to the enum, ends in the
            // assertion exception.
            switch (options.ProtocolType)
            {
                case ProtocolType.Http: return InitializeHttpBinding(options);
                case ProtocolType.Tcp: return InitializeTcpBinding(options);
                default: throw Asserter.FailException("Unknown protocol type: " + options.ProtocolType);
            }
        }

        private Binding InitializeTcpBinding(BindingOptions options)
        {
            // The second constructor argument turns on reliable sessions, which the
            // InactivityTimeout below applies to.
            var binding = new NetTcpBinding(DefaultSecurityMode, IsReliableSessionEnabled)
            {
                MaxReceivedMessageSize = DefaultMaxReceivedMessageSize,
                ReaderQuotas =
                {
                    MaxArrayLength = options.ReaderQuotasMaxArrayLength,
                    MaxDepth = options.ReaderQuotasMaxDepth,
                },
            };

            // Options are applied to the standard binding before it is wrapped, because the
            // CustomBinding is built from this binding's current state.
            ConfigureBindingOptions(binding, options);

            // InactivityTimeout belongs to the reliable session, not to Binding, so it is set here
            // rather than in ConfigureBindingOptions.
            if (options.InactivityTimeout.HasValue)
            {
                binding.ReliableSession.InactivityTimeout = options.InactivityTimeout.Value;
            }

            //This should not be necessary - but it works around an issue where clock skew exceptions were sometimes thrown on the server side
            var customBinding = new CustomBinding(binding);
            // WcfDefaultValues.MaxClockSkew is three hours, so client and server clocks may differ
            // by up to that much.
            wcfBindingUtility.ChangeMaxClockSkew(customBinding.Elements, WcfDefaultValues.MaxClockSkew);

            return customBinding;
        }

        private Binding InitializeHttpBinding(BindingOptions options)
        {
            Parameter.RequiresNotNull(options);

            // These are the same settings as the TCP path plus Mtom encoding. The two paths differ
            // only in binding class and encoding.
            var binding = new WSHttpBinding(DefaultSecurityMode, IsReliableSessionEnabled)
            {
                MaxReceivedMessageSize = DefaultMaxReceivedMessageSize,
                MessageEncoding = DefaultMessageEncoding,
                ReaderQuotas =
                {
                    MaxArrayLength = options.ReaderQuotasMaxArrayLength,
                    MaxDepth = options.ReaderQuotasMaxDepth,
                },
            };

            ConfigureBindingOptions(binding, options);

            if (options.InactivityTimeout.HasValue)
            {
                binding.ReliableSession.InactivityTimeout = options.InactivityTimeout.Value;
            }

            //This should not be necessary - but it works around an issue where clock skew exceptions were sometimes thrown on the server side
            var customBinding = new CustomBinding(binding);
            wcfBindingUtility.ChangeMaxClockSkew(customBinding.Elements, WcfDefaultValues.MaxClockSkew);

            return customBinding;
        }

        /// <summary>
        /// Each of the four timeouts is copied only when it has a value. For example, a null
        /// SendTimeout with a 30-second ReceiveTimeout changes only ReceiveTimeout.
        /// </summary>
        private static void ConfigureBindingOptions(Binding binding, BindingOptions options)
        {
            if (options.CloseTimeout.HasValue)
            {
                binding.CloseTimeout = options.CloseTimeout.Value;
            }

            if (options.OpenTimeout.HasValue)
            {
                binding.OpenTimeout = options.OpenTimeout.Value;
            }

            if (options.ReceiveTimeout.HasValue)
            {
                binding.ReceiveTimeout = options.ReceiveTimeout.Value;
            }

            if (options.SendTimeout.HasValue)
            {
                binding.SendTimeout = options.SendTimeout.Value;
            }
        }
    }
}
