namespace CA.Core.Localization
{
    /// <summary>
    /// Defines a language.
    /// </summary>
    public class Language
    {
        /// <summary>Gets or sets the name of the display.</summary>
        /// <value>The name of the display.</value>
        public string DisplayName { get; set; }

        /// <summary>Gets or sets the language code.</summary>
        /// <value>The language code.</value>
        public string LanguageCode { get; set; }
    }
}
