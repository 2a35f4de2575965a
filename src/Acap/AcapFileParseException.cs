using System;

namespace CA.Core.Acap;

/// <summary>
/// The ACAP file parse exception.
/// </summary>
[Serializable]
public class AcapFileParseException : Exception
{
    /// <summary>
    /// Initializes a new instance of the <see cref="AcapFileParseException"/> class.
    /// </summary>
    public AcapFileParseException()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="AcapFileParseException"/> class.
    /// </summary>
    /// <param name="message">
    /// The message.
    /// </param>
    public AcapFileParseException(string message)
        : base(message)
    {
    }

    /// <inheritdoc />
    public AcapFileParseException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}
