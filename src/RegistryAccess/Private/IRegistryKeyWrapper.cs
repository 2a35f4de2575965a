using System;
using Microsoft.Win32;

namespace CA.Core.RegistryAccess
{
	/// <summary>
	/// Interface for registry key wrapper designed to enable testing.
	/// </summary>
	public interface IRegistryKeyWrapper : IDisposable
	{
		/// <summary>
		/// Mirrors RegistryKey; disposing the wrapper releases the key it wraps.
		/// </summary>
		object GetValue(string keyName);

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1702:CompoundWordsShouldBeCasedCorrectly", MessageId = "SubKeys", Justification = "We are casing this exactly like Microsoft's own classes do.")]
		string[] GetSubKeys();

		string[] GetValueNames();

		/// <summary>
		/// valueKind fixes the stored registry type, for example RegistryValueKind.DWord for an
		/// int.
		/// </summary>
		void SetValue(string keyName, object value, RegistryValueKind valueKind);
		
		/// <summary>
		/// With throwOnMissingSubKey false, a missing subkey is ignored rather than reported, as in
		/// RegistryKey.DeleteSubKeyTree.
		/// </summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1702:CompoundWordsShouldBeCasedCorrectly", MessageId = "SubKey", Justification = "We are casing this exactly like Microsoft's own classes do.")]
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1702:CompoundWordsShouldBeCasedCorrectly", MessageId = "subKey", Justification = "We are casing this exactly like Microsoft's own classes do.")]
		void DeleteSubKeyTree(string subKeyName, bool throwOnMissingSubKey);

		/// <summary>
		/// Here the flag decides whether a missing value throws.
		/// </summary>
		void DeleteValue(string valueName, bool throwOnMissingValue);

		/// <summary>
		/// The full name of the key, hive included, as RegistryKey.Name gives it.
		/// </summary>
		string Name { get; }

		RegistryValueKind GetValueKind(string valueName);

		/// <summary>
		/// Opens a subkey read-only; null when it does not exist.
		/// </summary>
		IRegistryKeyWrapper OpenSubKey(string subKeyName);
	}
}
