using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace CA.Core.Firmware
{
	/// <summary>
	/// Both overloads produce the same FirmwareFileInfo, one from a file path and one from an open
	/// stream, and both can be cancelled through ct.
	/// </summary>
	public interface IFirmwareFileInfoReader
	{
		/// <summary>
		/// Gets the firmware file info.
		/// </summary>
		/// <param name="path">The path.</param>
		/// <param name="ct">The cancellation token.</param>
		/// <returns></returns>
		Task<FirmwareFileInfo> GetFirmwareFileInfoAsync(string path, CancellationToken ct);

		/// <summary>
		/// Gets the firmware file info.
		/// </summary>
		/// <param name="stream">The firmware file stream.</param>
		/// <param name="ct">The cancellation token.</param>
		/// <returns></returns>
		Task<FirmwareFileInfo> GetFirmwareFileInfoAsync(Stream stream, CancellationToken ct);
	}
}
