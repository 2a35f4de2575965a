/*
 * Pairs the registry key path to open with the name of the value inside that key.
 */
namespace CA.Core.RegistryAccess
{
    public class RegistryValueAddress
    {
        public RegistryValueAddress(string valuePath, string valueName)
        {
            this.ValuePath = valuePath;
            this.ValueName = valueName;
        }

        /// <summary>
        /// Both properties are set only by the constructor, so an instance never changes after
        /// creation.
        /// </summary>
        public string ValuePath { get; private set; }

        public string ValueName { get; private set; }
    }
}
