/*
 * Enumerates the three deployment environments that the code distinguishes.
 */
namespace CA.Core.Telemetering{
    public enum DeploymentEnvironment{
        Production,
        Development,
        Testing
    }
}
