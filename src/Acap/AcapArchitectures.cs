namespace CA.Core.Acap
{
    /// <summary>
    /// Represents the different acap architectures.
    /// </summary>
    public static class AcapArchitectures
    {
        /// <summary>
        /// Represents the string used in the URI for the Armv6 acap quadlet.
        /// </summary>
        public const string ArmV6 = "armv6";

        /// <summary>
        /// Represents the string used in the URI for the Armv7 acap quadlet.
        /// </summary>
        public const string ArmV7 = "armv7";

        /// <summary>
        /// Represents the string used in the URI for the Armv7hf acap quadlet.
        /// </summary>
        public const string ArmV7HF = "armv7hf";

        /// <summary>
        /// Represents the string used in the URI for the Cris acap quadlet.
        /// </summary>
        public const string Cris = "cris";

        /// <summary>
        /// Represents the string used in the URI for the Mips acap quadlet.
        /// </summary>
        public const string Mips = "mips";
    }
}
