using Microsoft.Win32;

namespace CA.Core.RegistryAccess
{
	/// <summary>
	/// An interface used to accessing registry keys and their values.
	/// </summary>
	public interface IRegistryWrapper
	{
		/// <summary>
		/// Keys open read-only unless writable is true, and registryView selects the 32- or 64-bit
		/// view.
		/// </summary>
		IRegistryKeyWrapper OpenRegistryKey(RegistryHive registryHive, RegistryView registryView, string keyName, bool writable = false);

		IRegistryKeyWrapper CreateRegistryKey(RegistryHive registryHive, RegistryView registryView, string keyName);

		/// <summary>
		/// Creates (or opens) the key so that only administrators and the system may access it.
		/// </summary>
		IRegistryKeyWrapper CreateProtectedRegistryKey(RegistryHive registryHive, RegistryView registryView, string keyName);
	}
}
