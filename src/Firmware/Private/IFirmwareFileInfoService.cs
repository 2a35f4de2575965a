/*
 * Declares internal asynchronous reads of the hardware ID list and the software version from a
 * firmware source stream.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace CA.Core.Firmware.Private
{
	internal interface IFirmwareFileInfoService
	{
		Task<IList<HardwareId>> ExractHardwareIdsAsync(Stream sourceStream);

		Task<SoftwareVersion> ExtractVersionAsync(Stream sourceStream);
	}
}
