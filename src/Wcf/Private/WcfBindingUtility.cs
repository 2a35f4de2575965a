/*
 * Changes WCF settings in place on a contract's operations and a binding's elements. One method
 * sets the serializer's object-graph item limit on each operation that has a data-contract
 * behavior. The other sets the allowed clock skew on a symmetric security element and on the
 * bootstrap element inside its secure-conversation token, so the session and the exchange that
 * sets it up use the same tolerance.
 */
using CA.Core.Wcf;
using System;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Security.Tokens;

namespace CA.Core.Wcf.Private
{
    class WcfBindingUtility : IWcfBindingUtility
    {
        public void ChangeMaxItemsInObjectGraph(OperationDescriptionCollection operations, int maxItems)
        {
            foreach (var currentOp in operations)
            {
                var dataContractBehavior = currentOp.Behaviors.Find<DataContractSerializerOperationBehavior>();

                // Operations without a data-contract serializer behavior keep their current
                // limits.
                if (dataContractBehavior != null)
                {
                    dataContractBehavior.MaxItemsInObjectGraph = maxItems;
                }
            }
        }

        public void ChangeMaxClockSkew(BindingElementCollection bindingCollection, TimeSpan maxClockSkew)
        {
            var securityBindingElement = bindingCollection.Find<SymmetricSecurityBindingElement>();
            // If the binding has no symmetric security element, nothing is changed.
            if (securityBindingElement != null)
            {
                ChangeMaxClockSkewOnBindingElement(securityBindingElement, maxClockSkew);

                // The cast requires the protection token to be a secure-conversation token; any
                // other kind throws InvalidCastException.
                var bootStrapBindingElement = ((SecureConversationSecurityTokenParameters)securityBindingElement.ProtectionTokenParameters).BootstrapSecurityBindingElement;
                ChangeMaxClockSkewOnBindingElement(bootStrapBindingElement, maxClockSkew);
            }
        }

        private static void ChangeMaxClockSkewOnBindingElement(SecurityBindingElement securityElement, TimeSpan maxClockSkew)
        {
            // For Local Timestamps only
            securityElement.LocalServiceSettings.MaxClockSkew = maxClockSkew;
            securityElement.LocalClientSettings.MaxClockSkew = maxClockSkew;

            // Only TimeSpan.MaxValue also stretches lifetimes and windows to the maximum and turns
            // off timestamps and replay detection, so time-based checks stop rejecting messages.
            if (maxClockSkew == TimeSpan.MaxValue)
            {
                securityElement.LocalServiceSettings.TimestampValidityDuration = maxClockSkew;
                securityElement.LocalServiceSettings.ReplayWindow = maxClockSkew;
                securityElement.LocalServiceSettings.IssuedCookieLifetime = maxClockSkew;
                securityElement.LocalServiceSettings.SessionKeyRenewalInterval = maxClockSkew;
                securityElement.LocalServiceSettings.SessionKeyRolloverInterval = maxClockSkew;

                securityElement.LocalClientSettings.TimestampValidityDuration = maxClockSkew;
                securityElement.LocalClientSettings.ReplayWindow = maxClockSkew;
                securityElement.LocalClientSettings.SessionKeyRenewalInterval = maxClockSkew;
                securityElement.LocalClientSettings.SessionKeyRolloverInterval = maxClockSkew;

                securityElement.IncludeTimestamp = false;
                securityElement.LocalServiceSettings.DetectReplays = false;
                securityElement.LocalClientSettings.DetectReplays = false;
            }
        }
    }
}
