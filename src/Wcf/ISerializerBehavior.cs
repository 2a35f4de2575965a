using System.Runtime.Serialization;

namespace CA.Core.Wcf
{
    /// <summary>
    /// Defines a behavior for serialization.
    /// </summary>
    public interface ISerializerBehavior
    {
        IDataContractSurrogate DataContractSurrogate { get; }

        DataContractResolver DataContractResolver { get; }
    }
}
