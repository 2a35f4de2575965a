/*
 * Holds the lower-case architecture strings, one per AcapArchitecture member except Any.
 */
namespace CA.Core.Acap;

public static class AcapArchitectureNames
{
    public const string ArmV6 = "armv6";
    public const string ArmV7 = "armv7";
    public const string ArmV7HF = "armv7hf";
    public const string Cris = "cris";
    public const string Mips = "mips";
    public const string Aarch64 = "aarch64";
}
