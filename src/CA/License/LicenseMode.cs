using System.Reflection;

namespace CA.Core.License
{
	/// <summary>
	/// Possible stages of license usage.
	/// </summary>
	[Obfuscation(Exclude = true)] //LicenseMode is serialized, so we need to hide all values without changing the names
	public enum LicenseMode
	{
		/// <summary>
		/// Initial value of license.
		/// </summary>
		NotSelected,

		/// <summary>
		/// License limiting the device count.
		/// </summary>
		One,

		/// <summary>
		/// License for unregistered device with time limit.
		/// </summary>
		Demo,

		/// <summary>
		/// Unlimited licensed version.
		/// </summary>
		Licensed
	}
}
