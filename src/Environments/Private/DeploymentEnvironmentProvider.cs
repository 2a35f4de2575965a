/*
 * Decides once, on first request, whether the app runs as Development, Production or Testing, and
 * caches the answer in a Lazy for the singleton's lifetime.
 */
using Telvonex.Core.DependencyInjection;
using CA.Core.ApplicationSettings;
using CA.Core.Telemetering;

namespace CA.Core.Environments.Private;

[SingleInstance]
public class DeploymentEnvironmentProvider : IDeploymentEnvironmentProvider
{
    private readonly IBuildConfiguration buildConfiguration;
    private readonly IProductInformation productInformation;
    private readonly Lazy<DeploymentEnvironment> deploymentEnvironment;

    public DeploymentEnvironmentProvider(IBuildConfiguration buildConfiguration, IProductInformation productInformation)
    {
        this.buildConfiguration = buildConfiguration;
        this.productInformation = productInformation;
        deploymentEnvironment = new Lazy<DeploymentEnvironment>(DetermineDeploymentEnvironment);
    }

    public DeploymentEnvironment GetDeploymentEnvironment()
    {
        return deploymentEnvironment.Value;
    }

    /// <summary>
    /// Debug builds are always Development. Otherwise, a parseable version with a major part above
    /// zero means Production, and anything else is Testing. For example, "1.4.2" gives Production,
    /// "0.9.1" gives Testing, and "5" or "abc" also give Testing, because Version.TryParse needs at
    /// least two components.
    /// </summary>
    private DeploymentEnvironment DetermineDeploymentEnvironment()
    {
        if (buildConfiguration.IsDebug())
        {
            return DeploymentEnvironment.Development;
        }

        if (Version.TryParse(productInformation.ProductVersion, out Version version))
        {
            if (version.Major > 0)
            {
                return DeploymentEnvironment.Production;
            }
        }

        return DeploymentEnvironment.Testing;
    }
}
