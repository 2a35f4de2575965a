using System.Reflection;

namespace CA.Core.Wcf
{
    /// <summary>
    /// Defines a type of wire protocol.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public enum ProtocolType
    {
        /// <summary>
        /// Hypertext Transfer Protocol.
        /// </summary>
        Http,

        /// <summary>
        /// Transmission Control Protocol
        /// </summary>
        Tcp
    }
}
