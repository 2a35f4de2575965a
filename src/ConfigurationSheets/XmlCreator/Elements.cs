namespace CA.Core.ConfigurationSheets.XmlCreator
{
    /// <summary>
    /// Element names inside the configuration sheet's sections, which the sheet's XSLT matches.
    /// </summary>
    public static class Elements
    {
        public const string Title = "Title";
        public const string Subtitle = "Subtitle";
        public const string Setting = "Setting";
        public const string Name = "Name";
        public const string Value = "Value";
        public const string Values = "Values";

        /// <summary>
        /// Setting names of the telemetry section.
        /// </summary>
        public static class Telemetry
        {
            public const string MayShareAnonymousData = "Telemetry.MayShareAnonymousData";
        }
    }
}
