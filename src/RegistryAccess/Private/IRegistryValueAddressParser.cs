/*
 * Declares parsing a registry path and value name into RegistryValueAddress, and combining two
 * path fragments.
 */
namespace CA.Core.RegistryAccess
{
	public interface IRegistryValueAddressParser
	{
		RegistryValueAddress Parse(string registryPath, string valueName);

		string Combine(string firstFragment, string secondFragment);
	}
}
