/*
 * Internal lookup returning an instrumentation key string for a deployment environment.
 */
using CA.Core.Environments;

namespace CA.Core.Telemetering
{
    internal interface IInstrumentationKeyService
    {
        string GetInstrumentationKey(DeploymentEnvironment deploymentEnvironment);
    }
}
