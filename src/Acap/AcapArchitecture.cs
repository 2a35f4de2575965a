/*
 * Lists the processor architectures an application package can target, plus Any.
 */
namespace CA.Core.Acap
{
    public enum AcapArchitecture
    {
        Any,
        Mips,
        Cris,
        ArmV6,
        ArmV7,
        ArmV7HF,
        Aarch64
    }
}
