/*
 * Internal contract that builds a RegistrationMessage from a server's friendly name.
 */
using System;
namespace CA.Core.DeploymentAgent.Private.Messages{
    internal interface IRegistrationMessageCreator{
        RegistrationMessage CreateRegistrationMessage(String acsServerFriendlyName);
    }
}
