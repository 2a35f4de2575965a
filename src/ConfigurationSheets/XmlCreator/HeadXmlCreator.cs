using Telvonex.Core.Contracts;
using CA.Core.ConfigurationSheets;
using Telvonex.Core.Logging;


namespace CA.Core.ConfigurationSheets.XmlCreator
{
    /// <summary>
    /// HeadXmlCreator
    /// </summary>
    public static class HeadXmlCreator
    {
        /// <summary>
        /// Generate part of configuration sheet XML with title and subtitle information.
        /// </summary>
        /// <param name="document">Configuration sheet document object to modify.</param>
        /// <param name="title">Title of the configuration document.</param>
        /// <param name="subtitle">Subtitle of the configuration document.</param>
        public static void Generate(ConfigurationSheet document, string title, string subtitle)
        {
            // Only the document and title are checked; a null subtitle reaches AddElement, which
            // throws for a null value.
            Parameter
                .RequiresNotNull(document)
                .RequiresNotNull(title)
                .OrThrow();
            Log.Info("Adding title information to configuration sheet XML");

            // The head is added as a new section, so calling this twice produces two head
            // sections.
            var headSection = document.AddSection(Sections.Head);
            headSection.AddElement(Elements.Title, title);
            headSection.AddElement(Elements.Subtitle, subtitle);
        }
    }
}
