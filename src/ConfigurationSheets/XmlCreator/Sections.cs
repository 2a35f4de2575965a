namespace CA.Core.ConfigurationSheets.XmlCreator
{
    /// <summary>
    /// Element names of the configuration sheet's sections, which the sheet's XSLT matches.
    /// </summary>
    public static class Sections
    {
        public const string Head = "Head";
        public const string Modules = "Modules";
        public const string Telemetry = "Telemetry";
        public const string FeatureToggles = "FeatureToggles";
    }
}
