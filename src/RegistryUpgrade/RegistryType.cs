namespace CA.Core.RegistryUpgrade
{
    /// <summary>
    /// The registry a stored upgrade version belongs to.
    /// </summary>
    public enum RegistryType
    {
        ServerRegistryLocalMachine,
        ClientRegistryCurrentUser,
        ClientRegistryLocalMachine
    }
}
