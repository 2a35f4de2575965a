namespace CA.Core.RegistryAccess.Private
{
    /// <summary>
    /// Splits a value address at its last backslash: Parse(root, @"a\b\name") gives (root\a\b, name).
    /// </summary>
    public class RegistryValueAddressParser : IRegistryValueAddressParser
    {
        private const char Separator = '\\';

        public RegistryValueAddress Parse(string registryPath, string valueName)
        {
            int index = valueName.LastIndexOf(Separator);
            if (index < 0)
            {
                return new RegistryValueAddress(registryPath, valueName);
            }

            return new RegistryValueAddress(Combine(registryPath, valueName.Substring(0, index)), valueName.Substring(index + 1));
        }

        public string Combine(string firstFragment, string secondFragment)
        {
            string first = (firstFragment ?? string.Empty).TrimEnd(Separator);
            string second = (secondFragment ?? string.Empty).TrimStart(Separator);
            if (first.Length == 0)
            {
                return second;
            }

            return second.Length == 0 ? first : first + Separator + second;
        }
    }
}
