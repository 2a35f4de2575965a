/*
 * Contract that reports which DeploymentEnvironment value currently applies.
 */
namespace CA.Core.Telemetering{
    public interface IDeploymentEnvironmentProvider{
        DeploymentEnvironment GetDeploymentEnvironment();
    }
}
