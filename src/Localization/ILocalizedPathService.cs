namespace CA.Core.Localization
{
    /// <summary>
    /// Folders of the localized resources for the activated languages.
    /// </summary>
    public interface ILocalizedPathService
    {
        string ResourcePath { get; }

        string ServerResourcePath { get; }

        string FallbackResourcePath { get; }
    }
}
