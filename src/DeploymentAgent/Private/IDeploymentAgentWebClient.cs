/*
 * Internal contract for exchanging messages with a given DeploymentAgent at a URI suffix. One
 * overload sends a request and returns no result, another sends a request and returns a typed
 * result, and a third fetches a typed result without sending a message. All three accept a
 * cancellation token.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
namespace CA.Core.DeploymentAgent.Private{
    internal interface IDeploymentAgentWebClient{
        Task SendToDeploymentAgentAsync<TRequest>(DeploymentAgent deploymentAgent, TRequest message, String uriSuffix, CancellationToken ct);
        Task<TResult> SendToDeploymentAgentAsync<TRequest, TResult>(DeploymentAgent deploymentAgent,
            TRequest message, String uriSuffix, CancellationToken ct);
        Task<TResult> GetFromDeploymentAgentAsync<TResult>(DeploymentAgent deploymentAgent, String uriSuffix, CancellationToken ct);
    }
}
