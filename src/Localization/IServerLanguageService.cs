namespace CA.Core.Localization
{
    public interface IServerLanguageService
    {
        /// <summary>
        /// The server's language code from the registry, or null when absent.
        /// </summary>
        string GetServerLanguageCode();
    }
}
