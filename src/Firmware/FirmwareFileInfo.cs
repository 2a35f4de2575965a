/*
 * Pairs a firmware version with the hardware IDs it lists; both are set only in the constructor.
 */
using System.Collections.Generic;

namespace CA.Core.Firmware
{
    public class FirmwareFileInfo
    {
        public FirmwareFileInfo(SoftwareVersion firmwareVersion, IList<HardwareId> hardwareIds)
        {
            // The caller's list is kept as is, not copied, so later changes to it show through
            // here.
            HardwareIds = hardwareIds;
            FirmwareVersion = firmwareVersion;
        }

        public SoftwareVersion FirmwareVersion { get; private set; }

        public IList<HardwareId> HardwareIds { get; private set; }
    }
}
