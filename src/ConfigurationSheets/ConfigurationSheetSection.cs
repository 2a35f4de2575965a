using System;
using System.Collections.Generic;
using System.Collections;
using System.Xml;
using Telvonex.Core.Contracts;
using CA.Core.ConfigurationSheets;
using CA.Core.ConfigurationSheets.XmlCreator;
using CA.Core.Text;
using Telvonex.Core.Logging;

namespace CA.Core.ConfigurationSheets
{
    /// <summary>
    /// <para>Defines a section in the generated configuration sheet.</para>
    /// Each section generates a group of html components on the HTML configuration sheet, and in
    /// general this is accomplished using:
    /// <para>a) A heading with the underlying section type name</para>
    /// <para>b) Name-value pairs in a table with Name and Value columns</para>
    /// <para>c) One or many columns for non-name value data</para>
    /// </summary>
    public class ConfigurationSheetSection
    {
        private readonly ConfigurationSheet document;
        private readonly XmlElement root;

        /// <summary>
        /// Constructs a new configuration sheet section.
        /// </summary>
        /// <seealso cref="ConfigurationSheet.AddSection(string)" />
        internal ConfigurationSheetSection(ConfigurationSheet document, XmlElement root)
        {
            this.document = document;
            this.root = root;
        }

        /// <summary>
        /// Adds a subsection to a previously added subject.
        /// </summary>
        /// <param name="name">Name of the subsection.</param>
        /// <returns>Subsection for the specified type.</returns>
        public ConfigurationSheetSection AddSection(string name)
        {
            // The subsection shares this sheet's document, so its elements are created by the same
            // owner and nested under this section's element.
            var element = this.document.CreateAndAppendElement(this.root, name);
            return new ConfigurationSheetSection(this.document, element);
        }

        /// <summary>
        /// Adds a setting under a specific section.
        /// </summary>
        /// <param name="name">Setting's name.</param>
        /// <param name="value">Value of the setting.</param>
        public void AddSetting(string name, string value)
        {
            // Only the name is checked here, since a null value is tolerated further down.
            Parameter
                .RequiresNotNull(name)
                .OrThrow();

            // A null value is logged and written as an empty element rather than rejected, so one
            // unreadable setting does not abort the whole sheet.
            if (value == null)
            {
                Log.Warn($"{nameof(value)} cannot be null for xml element {name}.");
                value = string.Empty;
            }

            // Each setting becomes a Setting element holding a Name child and a Value child,
            // appended after any earlier content of this section.
            XmlElement setting = this.document.CreateAndAppendElement(this.root, Elements.Setting);
            this.document.CreateAndAppendElement(setting, Elements.Name, name);
            this.document.CreateAndAppendElement(setting, Elements.Value, value);
        }

        /// <summary>
        /// Adds a setting under a specific section.
        /// </summary>
        /// <param name="name">Settings's name.</param>
        /// <param name="values">Values of the setting.</param>
        public void AddSettings(string name, IEnumerable<string> values)
        {
            Parameter
                .RequiresNotNull(name)
                .OrThrow();

            // Unlike AddSetting, a null list is rejected outright; an empty list still produces a
            // Setting with an empty Values element.
            if (values == null)
            {
                throw new ArgumentNullException(
                    nameof(values),
                    Txt.I($"Null values are not allowed for xml element {name}"));
            }

            XmlElement setting = this.document.CreateAndAppendElement(this.root, Elements.Setting);
            this.document.CreateAndAppendElement(setting, Elements.Name, name);
            XmlElement valuesElement = this.document.CreateAndAppendElement(setting, Elements.Values);
            // Values are appended in enumeration order, and the sequence is walked once.
            foreach (string value in values)
            {
                this.document.CreateAndAppendElement(valuesElement, Elements.Value, value);
            }
        }

        /// <summary>
        /// Adds single element under a specific section.
        /// </summary>
        /// <param name="name">XML element name.</param>
        /// <param name="value">Value of the element.</param>
        public void AddElement(string name, string value)
        {
            Parameter
                .RequiresNotNull(name)
                .OrThrow();

            // Single elements reject null values instead of substituting an empty string as
            // AddSetting does.
            if (value == null)
            {
                throw new ArgumentNullException(
                    nameof(value),
                    Txt.I($"Null value is not allowed for xml element {name}"));
            }

            this.document.CreateAndAppendElement(this.root, name, value);
        }
    }
}
