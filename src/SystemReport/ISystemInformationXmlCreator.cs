/*
 * Generates system information into a ConfigurationSheet for the given application language.
 */
using CA.Core.ConfigurationSheets;

namespace CA.Core.SystemReport
{
    public interface ISystemInformationXmlCreator
    {
        void Generate(ConfigurationSheet document, string applicationLanguage);
    }
}
