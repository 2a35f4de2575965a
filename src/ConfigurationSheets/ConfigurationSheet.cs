/*
 * Builds an XML document that subclasses fill through AddContentAsync and sections, then
 * serializes it and turns it into a standalone HTML page. The constructor creates the document
 * with a UTF-8 declaration and a single "Document" root. AddSection and the internal
 * CreateAndAppendElement overloads grow the tree, creating every node from that same document.
 * GenerateXmlAsync runs the subclass content step, cleans every text node and writes indented XML.
 * ConvertToHtml applies the subclass's XSLT to such XML, then prepends a doctype line, injects a
 * style block into the head and script blocks before the closing html tag.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Xsl;
using Telvonex.Core.Contracts;
using CA.Core.Text;
using CA.Core.ConfigurationSheets.Private;

namespace CA.Core.ConfigurationSheets
{
    /// <summary>
    /// A wrapper around an XML tree.
    /// </summary>
    public abstract class ConfigurationSheet
    {
        /// <summary>
        /// Every element is created from this one document; appending a node created by another
        /// XmlDocument would throw, so parents passed in must belong to this tree.
        /// </summary>
        private readonly XmlDocument document;
        /// <summary>
        /// Root element named "Document"; AddSection appends each section directly under it.
        /// </summary>
        private readonly XmlElement topLevelNode;

        protected ConfigurationSheet()
        {
            document = new XmlDocument();

            var xmlDeclaration = document.CreateXmlDeclaration("1.0", "UTF-8", null);
            document.AppendChild(xmlDeclaration);

            topLevelNode = CreateAndAppendElement(document, "Document");
        }

        /// <summary>
        /// The XSLT source as a string; ConvertToHtml parses it again on each call.
        /// </summary>
        protected abstract string XslTemplate
        {
            get;
        }

        /// <summary>
        /// Generates XML in string form.
        /// </summary>
        /// <returns>XML in string form.</returns>
        public async Task<string> GenerateXmlAsync()
        {
            // Content is added before cleaning, so text added by the subclass is stripped too;
            // calling this twice runs AddContentAsync twice on the same tree.
            await AddContentAsync();
            RemoveInvalidXmlCharactersInXmlSubTree(document);
            return ConvertToXmlString();
        }

        /// <summary>
        /// Converts an XML string to HTML by applying an XSLT.
        /// </summary>
        /// <param name="configurationSheetXml">The configuration sheet XML as a string.</param>
        /// <returns>The configuration sheet HTML as a string.</returns>
        public string ConvertToHtml(string configurationSheetXml)
        {
            Parameter.RequiresNotNull(configurationSheetXml);

            string htmlAsString;
            using (var sr = new StringReader(XslTemplate))
            {
                using (var xmlReader = XmlReader.Create(sr))
                {
                    htmlAsString = ApplyXslt(configurationSheetXml, xmlReader);
                }
            }

            // Each step searches the string it is given, so the doctype prefix added here does not
            // shift the insert positions found by the later steps.
            htmlAsString = ApplyMetadata(htmlAsString);
            htmlAsString = ApplyStyles(htmlAsString);
            return ApplyScripts(htmlAsString);
        }

        public ConfigurationSheetSection AddSection(string name)
        {
            // The section receives this sheet along with its new element under the root; the name
            // becomes an element name, so it must be a valid XML name.
            return new ConfigurationSheetSection(this, CreateAndAppendElement(topLevelNode, name));
        }

        protected abstract Task AddContentAsync();

        internal XmlElement CreateAndAppendElement(XmlNode parent, string name)
        {
            Parameter.RequiresNotNull(parent);

            // Null and empty names both throw ArgumentNullException here.
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException(nameof(name));
            }

            var element = document.CreateElement(name);
            parent.AppendChild(element);
            return element;
        }

        internal XmlElement CreateAndAppendElement(XmlNode parent, string name, string innerText)
        {
            Parameter.RequiresNotNull(parent);
            Parameter.RequiresNotNull(name);
            Parameter.RequiresNotNull(innerText);

            var element = document.CreateElement(name);
            // InnerText stores the text as given; characters such as < and & are escaped only when
            // the document is written.
            element.InnerText = innerText;
            parent.AppendChild(element);
            return element;
        }

        /// <summary>
        /// Walks the whole tree depth first and changes only text nodes; attribute values and CDATA
        /// sections are left untouched, since attributes are not child nodes and CDATA has its own
        /// node type.
        /// </summary>
        private static void RemoveInvalidXmlCharactersInXmlSubTree(XmlNode node)
        {
            if (node.NodeType == XmlNodeType.Text)
            {
                node.InnerText = StripInvalidXmlCharacters(node.InnerText);
            }

            foreach (var childNode in node.ChildNodes)
            {
                RemoveInvalidXmlCharactersInXmlSubTree((XmlNode)childNode);
            }
        }

        private static string StripInvalidXmlCharacters(string content)
        {
            // Entities are decoded first, then every character XmlConvert.IsXmlChar rejects is
            // dropped; for example "a&lt;b" followed by U+0001 becomes "a<b", and the writer
            // escapes the < again on output.
            return new string(WebUtility.HtmlDecode(content).Where(XmlConvert.IsXmlChar).ToArray());
        }

        private string ConvertToXmlString()
        {
            var stringWriter = new StringWriter(CultureInfo.InvariantCulture);
            // The declaration node created in the constructor is written along with the content,
            // with indentation.
            var xmlWriter = new XmlTextWriter(stringWriter) { Formatting = Formatting.Indented };
            document.WriteTo(xmlWriter);
            return stringWriter.ToString();
        }

        private static string ApplyXslt(string xml, XmlReader xslt)
        {
            XslCompiledTransform compiledXslt;

            // In debug builds the stylesheet is compiled with XSLT debugging enabled.
            if (Build.IsDebug)
            {
                compiledXslt = new XslCompiledTransform(true);
            }
            else
            {
                compiledXslt = new XslCompiledTransform();
            }

            // If this code is used enough in the future, it should be wrapped in a disposable object,
            // so that the using clause can dispose of the XmlReader and StringWriter objects.
            compiledXslt.Load(xslt);

            string result;
            using (var sw = new StringWriter(CultureInfo.InvariantCulture))
            {
                // The stylesheet's own output settings (xsl:output method="html") are used, so the
                // HTML gets no XML declaration.
                using (var xmlWriter = XmlWriter.Create(sw, compiledXslt.OutputSettings))
                {
                    // The XML string is parsed here, so malformed input surfaces as an
                    // XmlException from the transform.
                    compiledXslt.Transform(XmlReader.Create(new StringReader(xml)), xmlWriter);
                }

                // The string is read after the writer is closed, so all output is flushed.
                result = sw.GetStringBuilder().ToString();
            }

            return result;
        }

        // This code makes it so the report will show up in the Local Machine Zone in Internet Explorer. This lets scripts be run.
        private static string ApplyMetadata(string html)
        {
            // The doctype goes first, then this comment on its own line, then the transformed
            // HTML.
            var metaData = Txt.I($"\r\n<!-- saved from url=(0014)about:internet -->\r\n");
            return Txt.I($"<!DOCTYPE html>{metaData}{html}");
        }

        private static string ApplyStyles(string html)
        {
            // Style text comes from the resource class and is wrapped in a single style tag.
            var style = Txt.I($"{GetStyleTag(ConfigurationSheetScriptResources.ServerConfigurationStyles)}");
            return html.Insert(GetIndexOfHeadTag(html), style);
        }

        private static string ApplyScripts(string html)
        {
            // Scripts are inserted in this order, and a browser runs inline scripts in document
            // order, so jQuery is loaded before the scripts that follow it.
            var scripts = Txt.I(
                $"{GetScriptTag(ConfigurationSheetScriptResources.JQuery311Min)}",
                $"{GetScriptTag(ConfigurationSheetScriptResources.Main)}",
                $"{GetScriptTag(ConfigurationSheetScriptResources.ColorRows)}",
                $"{GetScriptTag(ConfigurationSheetScriptResources.Filter)}",
                $"{GetScriptTag(ConfigurationSheetScriptResources.Tabs)}",
                $"{GetScriptTag(ConfigurationSheetScriptResources.JQueryTableSorterMin)}");

            return html.Insert(GetIndexOfHtmlEndTag(html), scripts);
        }

        private static int GetIndexOfHtmlEndTag(string html)
        {
            // Finds the first exact "</html>"; if it is absent, IndexOf returns -1 and the Insert
            // in ApplyScripts throws ArgumentOutOfRangeException.
            return html.IndexOf("</html>", StringComparison.Ordinal);
        }

        private static int GetIndexOfHeadTag(string html)
        {
            // The result is the offset just past the first exact, case-sensitive "<head>"; a head
            // tag with attributes or in other case does not match.
            return html.IndexOf("<head>", StringComparison.Ordinal) + "<head>".Length;
        }

        private static string GetScriptTag(string script)
        {
            // Script text is placed between the tags as-is, with no escaping.
            return Txt.I($@"<script type=""text/javascript"">{script}</script>");
        }

        private static string GetStyleTag(string style)
        {
            return Txt.I($"<style>{style}</style>");
        }
    }
}
