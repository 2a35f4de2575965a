/*
 * Sends JSON to the deployment agent and reads JSON back over HTTP using the WebClient class.
 * Public methods serialize requests with Json.NET, call a private POST or GET helper, and
 * deserialize the response text into the requested type. Each helper creates its own WebClient
 * carrying the agent's user and password and appends the API path to the agent URI. The helpers
 * convert WebException and UriFormatException into DeploymentAgentException, so callers handle one
 * failure type.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.Core.Contracts;
using Telvonex.Core.Logging;
using Newtonsoft.Json;

namespace CA.Core.DeploymentAgent.Private
{
    internal class DeploymentAgentWebClient : IDeploymentAgentWebClient
    {
        /// <summary>
        /// The response body is discarded; the returned task completes when the POST finishes or
        /// fails.
        /// </summary>
        public Task SendToDeploymentAgentAsync<TRequest>(DeploymentAgent deploymentAgent, TRequest message, string uriSuffix, CancellationToken ct)
        {
            var serializedMessage = JsonConvert.SerializeObject(message);
            return SendToDeploymentAgentInternalAsync(deploymentAgent, serializedMessage, uriSuffix, ct);
        }

        public async Task<TResult> SendToDeploymentAgentAsync<TRequest, TResult>(DeploymentAgent deploymentAgent, TRequest message, string uriSuffix, CancellationToken ct)
        {
            var serializedMessage = JsonConvert.SerializeObject(message);
            var resultMessage = await SendToDeploymentAgentInternalAsync(deploymentAgent, serializedMessage, uriSuffix, ct);

            var result = JsonConvert.DeserializeObject<TResult>(resultMessage);
            // A body that deserializes to null, such as the JSON literal null, becomes a
            // DeploymentAgentException instead of a null result.
            if (result == null)
                throw new DeploymentAgentException("Unable to deserialize response");

            return result;
        }

        public async Task<TResult> GetFromDeploymentAgentAsync<TResult>(DeploymentAgent deploymentAgent, string uriSuffix, CancellationToken ct)
        {
            var resultMessage = await GetFromDeploymentAgentInternalAsync(deploymentAgent, uriSuffix, ct);

            var result = JsonConvert.DeserializeObject<TResult>(resultMessage);
            if (result == null)
                throw new DeploymentAgentException($"Unable to deserialize response {resultMessage} into type {typeof(TResult)}");

            return result;
        }

        private static async Task<string> SendToDeploymentAgentInternalAsync(DeploymentAgent deploymentAgent, string message, string uriSuffix, CancellationToken ct)
        {
            Parameter.RequiresNotNullOrWhiteSpace(message);
            Parameter.RequiresNotNullOrWhiteSpace(uriSuffix);

            // The token is checked once, before the request, and is not passed to the WebClient
            // call below.
            ct.ThrowIfCancellationRequested();

            // A new WebClient is created for each call and disposed when the request ends, so no
            // client or credential state is shared between requests.
            using (var webClient = CreateWebClientAndSetCredentials(deploymentAgent))
            {
                try
                {
                    var targetUri = new Uri(deploymentAgent.DeploymentAgentUri + uriSuffix);
                    Log.Debug($"DeploymentAgent POST {targetUri}");

                    // UploadStringTaskAsync sends the string as the body of a POST and returns the
                    // response body as text.
                    var result = await webClient.UploadStringTaskAsync(targetUri, message);
                    // Only the length is logged for POST replies, while the GET helper logs the
                    // whole body.
                    Log.Debug($"DeploymentAgent result received, length={result?.Length ?? 0}");
                    return result;
                }
                catch (WebException webException)
                {
                    throw new DeploymentAgentException("Error when sending message to Deployment Agent", webException);
                }
                catch (UriFormatException uriFormatException)
                {
                    throw new DeploymentAgentException("The URI to the Deployment Agent is in the wrong format:", uriFormatException);
                }
            }
        }

        private static async Task<string> GetFromDeploymentAgentInternalAsync(DeploymentAgent deploymentAgent, string uriSuffix, CancellationToken ct)
        {
            Parameter.RequiresNotNullOrWhiteSpace(uriSuffix);

            ct.ThrowIfCancellationRequested();

            using (var webClient = CreateWebClientAndSetCredentials(deploymentAgent))
            {
                try
                {
                    var targetUri = new Uri(deploymentAgent.DeploymentAgentUri + uriSuffix);
                    Log.Debug($"DeploymentAgent GET {targetUri}");

                    var result = await webClient.DownloadStringTaskAsync(targetUri);
                    Log.Debug($"DeploymentAgent result={result}");
                    return result;
                }
                catch (WebException webException)
                {
                    throw new DeploymentAgentException("Error when getting from the Deployment Agent", webException);
                }
                catch (UriFormatException uriFormatException)
                {
                    throw new DeploymentAgentException("The URI to the Deployment Agent is in the wrong format:", uriFormatException);
                }
            }
        }

        private static WebClient CreateWebClientAndSetCredentials(DeploymentAgent deploymentAgent)
        {
            // NetworkCredential gives WebClient the registry user and password for HTTP
            // authentication.
            return new WebClient
            {
                Credentials = new NetworkCredential(deploymentAgent.DeploymentAgentUser, deploymentAgent.DeploymentAgentPassword),
            };
        }
    }
}
