using System;

using CA.Core.ApplicationSettings;
using CA.Core.Environments;

namespace CA.Core.Telemetering.Private
{
    /// <summary>
    /// Provides an runtime used to infer the current deployment
    /// environment.
    /// </summary>
    public class DeploymentEnvironmentProvider : IDeploymentEnvironmentProvider
    {
        private readonly IBuildConfiguration buildConfiguration;
        private readonly IProductInformation productInformation;

        /// <summary>
        /// Initializes an instance of <see cref="DeploymentEnvironmentProvider"/>.
        /// </summary>
        /// <param name="buildConfiguration">A reference to the product's build configuration.</param>
        /// <param name="productInformation">A reference to the product's information.</param>
        public DeploymentEnvironmentProvider(IBuildConfiguration buildConfiguration, IProductInformation productInformation)
        {
            this.buildConfiguration = buildConfiguration;
            this.productInformation = productInformation;
        }

        /// <inheritdoc/>
        public DeploymentEnvironment GetDeploymentEnvironment()
        {
            // A debug build is always Development, whatever the version number.
            if (buildConfiguration.IsDebug())
            {
                return DeploymentEnvironment.Development;
            }

            // Versions are numbered so that major 0 marks a pre-release build. For example,
            // "0.9.1" gives Testing and "2.3.0" gives Production.
            if (Version.TryParse(productInformation.ProductVersion, out Version version))
            {
                var isRelease = (version.Major != 0);

                return isRelease
                    ? DeploymentEnvironment.Production
                    : DeploymentEnvironment.Testing;
            }

            // An unparsable or missing version falls back to Testing, never Production.
            return DeploymentEnvironment.Testing;
        }
    }
}
