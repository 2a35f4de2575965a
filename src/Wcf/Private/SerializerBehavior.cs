using System;
using System.Runtime.Serialization;
using System.Xml;

namespace CA.Core.Wcf.Private
{
    /// <summary>
    /// Serialization behavior for the service hosts and channel factories: no surrogate, and a
    /// resolver that lets a type the contract does not know travel under its CLR name and
    /// assembly, as the event serializer does with assembly-qualified names.
    /// </summary>
    internal class SerializerBehavior : ISerializerBehavior
    {
        /// <inheritdoc />
        public IDataContractSurrogate DataContractSurrogate => null;

        /// <inheritdoc />
        public DataContractResolver DataContractResolver { get; } = new TypeNameResolver();

        private class TypeNameResolver : DataContractResolver
        {
            public override bool TryResolveType(Type type, Type declaredType, DataContractResolver knownTypeResolver, out XmlDictionaryString typeName, out XmlDictionaryString typeNamespace)
            {
                // Known types keep their data contract names.
                if (knownTypeResolver.TryResolveType(type, declaredType, null, out typeName, out typeNamespace))
                {
                    return true;
                }

                var dictionary = new XmlDictionary();
                typeName = dictionary.Add(type.FullName);
                typeNamespace = dictionary.Add(type.Assembly.FullName);
                return true;
            }

            public override Type ResolveName(string typeName, string typeNamespace, Type declaredType, DataContractResolver knownTypeResolver)
            {
                var type = knownTypeResolver.ResolveName(typeName, typeNamespace, declaredType, null);
                if (type != null)
                {
                    return type;
                }

                // Only a type that fits where it is read is loaded by its name.
                type = Type.GetType(typeName + ", " + typeNamespace, throwOnError: false);
                return type != null && declaredType.IsAssignableFrom(type) ? type : null;
            }
        }
    }
}
