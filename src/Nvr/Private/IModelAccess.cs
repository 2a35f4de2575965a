namespace CA.Core.Nvr.Private;

/// <summary>
/// Reads the BIOS OEM strings of this machine.
/// </summary>
internal interface IModelAccess
{
    OemStringsContainer ReadOemString();
}
