/*
 * Reads the server's language code as a string value under the server base registry path; injected
 * lookups supply both the path and the key name. A new local registry accessor is created on every
 * call and nothing is cached, so each call reads the current registry value. The result can be
 * null.
 */
using Telvonex.Core.DependencyInjection;
using CA.Core.RegistryAccess;

namespace CA.Core.Localization.Private;

[SingleInstance]
internal class ServerLanguageService : IServerLanguageService
{
    private readonly IRegistryAccessorFactory registryAccessorFactory;
    private readonly IKnownRegistryPaths knownRegistryPaths;
    private readonly IKnownRegistryKeys knownRegistryKeys;

    public ServerLanguageService(
        IRegistryAccessorFactory registryAccessorFactory,
        IKnownRegistryPaths knownRegistryPaths,
        IKnownRegistryKeys knownRegistryKeys)
    {
        this.registryAccessorFactory = registryAccessorFactory;
        this.knownRegistryPaths = knownRegistryPaths;
        this.knownRegistryKeys = knownRegistryKeys;
    }

    public string? GetServerLanguageCode()
    {
        return this.GetServerLanguageInternal();
    }

    private string? GetServerLanguageInternal()
    {
        return this.GetServerRegistryRootAccessor().GetString(this.knownRegistryKeys.ServerLanguage);
    }

    private IRegistryAccessor GetServerRegistryRootAccessor()
    {
        return this.registryAccessorFactory.CreateLocal(this.knownRegistryPaths.ServerBasePath);
    }
}
