/*
 * Lets polymorphic ServerStatusEvent subclasses round-trip through JSON without .NET type names.
 * On write, the event is serialized and a "type" property is placed first. On read, that property
 * selects the concrete class. Both directions use a private inner serializer whose contract
 * resolver strips converters from status-event types, so the inner calls never re-enter this
 * converter. Adding an event type requires a new constant and a matching case in both switches.
 */
using System;
using CA.Core.ServiceControlCommunication.Messages;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace CA.Core.ServiceControlCommunication.Private
{
    public class StatusEventConverter : JsonConverter
    {
        /// <summary>
        /// These strings are the wire discriminators. The sender and the receiver must use the same
        /// values, so changing one breaks decoding of messages from the other side.
        /// </summary>
        private const string PortsBlockedTypeHint = "portsBlocked";
        private const string DatabaseUpgradeTypeHint = "databaseUpgrade";
        private const string DatabaseUpgradesTypeHint = "databaseUpgrades";        
        private const string ServerCertificateExpirationHint = "certExpiration";
        private const string CertificateAuthorityHealthCheckFailedHint = "caHealthCheckFailed";
        /// <summary>
        /// This inner serializer has its own settings and ignores the outer serializer passed to
        /// ReadJson and WriteJson.
        /// </summary>
        private readonly JsonSerializer statusEventSerializer;
        
        public StatusEventConverter()
        {
            // Null properties are omitted, and no $type metadata is written because the "type"
            // property takes its place.
            JsonSerializerSettings settings =
                new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore,
                    Formatting = Newtonsoft.Json.Formatting.Indented,
                    ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
                    TypeNameHandling = TypeNameHandling.None,
                    ReferenceLoopHandling = ReferenceLoopHandling.Serialize,
                    ContractResolver = new StatusEventContractResolver()
                };

            statusEventSerializer = JsonSerializer.Create(settings);
        }

        public override bool CanConvert(Type objectType)
        {
            // Only the exact base type matches here, not its subclasses.
            return typeof(ServerStatusEvent) == objectType;
        }

        public override object ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
        {
            // The whole object is loaded first so that "type" can be read wherever it appears
            // among the properties.
            var jObject = JObject.Load(reader);

            var type = GetTypeFromDiscriminator(jObject);
            // The object is read back as the concrete type chosen by the discriminator, with the
            // inner serializer mapping the properties directly.
            return statusEventSerializer.Deserialize(jObject.CreateReader(), type);
        }

        public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
        {
            if (value == null)
            {
                return;
            }

            // For a CertificateAuthorityHealthCheckFailedStatusEvent, this yields the serialized
            // properties with "type": "caHealthCheckFailed" as the first entry.
            var jObject = JObject.FromObject(value, statusEventSerializer);
            var discriminatorProperty = new JProperty("type", GetDiscriminatorForType(value));
            jObject.AddFirst(discriminatorProperty);
            jObject.WriteTo(writer);
        }

        private Type GetTypeFromDiscriminator(JObject jObject)
        {
            // A missing "type" property gives null, which falls to the default case and throws.
            string? typeDiscriminator = jObject["type"]?.Value<string>();
            switch (typeDiscriminator)
            {
                case PortsBlockedTypeHint:
                    return typeof(IncomingPortsBlockedStatusEvent);
                case DatabaseUpgradeTypeHint:
                    return typeof(DatabaseUpgradeStatusEvent);
                case DatabaseUpgradesTypeHint:
                    return typeof(DatabaseUpgradeStatusEvents);
                case ServerCertificateExpirationHint:
                    return typeof(ServerCertificateValidationEvent);
                case CertificateAuthorityHealthCheckFailedHint:
                    return typeof(CertificateAuthorityHealthCheckFailedStatusEvent);
                default:
                    throw new JsonSerializationException($"Unknown type: '{typeDiscriminator}");
            }
        }

        private string GetDiscriminatorForType(object value)
        {
            // Type patterns also match derived types, so a class derived from one of these would
            // get the hint of the first case it matches.
            switch (value)
            {
                case IncomingPortsBlockedStatusEvent _:
                    return PortsBlockedTypeHint;
                case DatabaseUpgradeStatusEvent _:
                    return DatabaseUpgradeTypeHint;
                case DatabaseUpgradeStatusEvents _:
                    return DatabaseUpgradesTypeHint;
                case ServerCertificateValidationEvent _:
                    return ServerCertificateExpirationHint;
                case CertificateAuthorityHealthCheckFailedStatusEvent _:
                    return CertificateAuthorityHealthCheckFailedHint;
                default:
                    throw new JsonSerializationException($"Unknown type: '{value.GetType()}'");
            }
        }

        /// <summary>
        /// Special serializer resolver that makes sure that properties marked with [JsonProperty] are respected in contrast to making all property names camelCase.
        /// </summary>
        private sealed class StatusEventContractResolver : CamelCasePropertyNamesContractResolver
        {
            /// <summary>
            /// Any converter declared on a status-event type is dropped here, so the inner
            /// serializer treats these types as plain objects. All other types keep the base
            /// resolution.
            /// </summary>
            protected override JsonConverter? ResolveContractConverter(Type objectType) => typeof(ServerStatusEvent).IsAssignableFrom(objectType)
                ? null
                : base.ResolveContractConverter(objectType);
        }
   }
}
