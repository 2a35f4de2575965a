namespace CA.Core.Acap
{
    /// <summary>
    /// The architecture of the ACAP application.
    /// </summary>
    public enum ApplicationArchitecture
    {
        /// <summary>
        /// Any architecture
        /// </summary>
        Any,
        /// <summary>
        /// Represents the mips architecture
        /// </summary>
        Mips,
        /// <summary>
        /// Represents the cris architecture
        /// </summary>
        Cris,
        /// <summary>
        /// Represents the armV6 architecture
        /// </summary>
        ArmV6,
        /// <summary>
        /// Represents the armV7 architecture
        /// </summary>
        ArmV7,
        /// <summary>
        /// Represents the armV7hf architecture
        /// </summary>
        ArmV7HF
    }
}
