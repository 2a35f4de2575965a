namespace CA.Core.Nvr.Private;

/// <summary>
/// Reads the computer system product values (vendor, serial, name) of this machine.
/// </summary>
internal interface IDeviceAccess
{
    ComputerSystemProductInfo ReadDeviceInformation();
}
