/*
 * Reads and writes telemetry settings and identifiers as registry values, choosing the registry
 * location from a product type: CreateLocal on the server base path for Server, CreateCurrentUser
 * on the client base path for Client. Each public method opens a new accessor through
 * CreateRegistryAccessor, most of them with the running product's type. Hardware hashes are kept
 * as a numbered run of values, Telemetry.HardwareHash.0, .1 and so on, read from index 0 up to the
 * first missing one, so the run has to stay contiguous. The enabled flag is looked up through
 * several locations and defaults to true.
 */
using Telvonex.Core.Contracts;
using CA.Core.ApplicationSettings;
using CA.Core.RegistryAccess;
using System.Collections.Generic;
using System.Linq;

namespace CA.Core.Telemetering.Private
{
    internal sealed class TelemetryRegistryIO : ITelemetryRegistryIO
    {
        /// <summary>
        /// Value names shared by the getters, the setters and the list returned by
        /// GetPersistentValueNames.
        /// </summary>
        private static class RegistryValueName
        {
            public const string MayShareAnonymousData = "Telemetry.MayShareAnonymousData";
            public const string UserId = "Telemetry.UserId";
            public const string UserIdGeneration = "Telemetry.UserIdGeneration";
            public const string TrialUserId = "Telemetry.TrialUserId";
            public const string HardwareHash = "Telemetry.HardwareHash";
            public const string ChangeCountTrialUserId = "Telemetry.ChangeCountTrialUserId";
            public const string ChangeCountHardwareHashes = "Telemetry.ChangeCountHardwareHashes";
        }

        private readonly IKnownRegistryPaths knownRegistryPaths;
        private readonly IRegistryAccessorFactory registryAccessorFactory;
        private readonly IProductInformation productInformation;

        public TelemetryRegistryIO(
            IKnownRegistryPaths knownRegistryPaths,
            IRegistryAccessorFactory registryAccessorFactory,
            IProductInformation productInformation)
        {
            this.knownRegistryPaths = knownRegistryPaths;
            this.registryAccessorFactory = registryAccessorFactory;
            this.productInformation = productInformation;
        }

        /// <summary>
        /// Reads any named boolean from the running product's location, handing defaultValue to the
        /// accessor.
        /// </summary>
        public bool GetBooleanValue(string valueName, bool defaultValue = false)
        {
            var registryAccessor = CreateRegistryAccessor(productInformation.TelvonexProductType);
            return registryAccessor.GetBoolean(valueName, defaultValue);
        }

        /// <summary>
        /// Lists the value names this class writes for the given product type, including the name
        /// of each stored hardware hash; MayShareAnonymousData is not in the list.
        /// </summary>
        public IReadOnlyCollection<string> GetPersistentValueNames(TelvonexProductType productType)
        {
            var ownValuesToBeDeleted = new string[]
            {
                RegistryValueName.UserId,
                RegistryValueName.UserIdGeneration,
                RegistryValueName.TrialUserId,
                RegistryValueName.ChangeCountTrialUserId,
                RegistryValueName.ChangeCountHardwareHashes
            };

            var registryAccessor = CreateRegistryAccessor(productType);

            // ToList runs the lazy hash scan now, so the registry is read once here instead of on
            // every enumeration of the result.
            return ownValuesToBeDeleted
                .Concat(GetHardwareHashes(registryAccessor).Select(x => x.Name))
                .ToList();
        }

        public string GetUserId()
        {
            var registryAccessor = CreateRegistryAccessor(productInformation.TelvonexProductType);
            return registryAccessor.GetString(RegistryValueName.UserId);
        }

        /// <summary>
        /// The nullable result of the accessor is passed straight through, as are the other integer
        /// getters below.
        /// </summary>
        public int? GetUserIdGeneration()
        {
            var registryAccessor = CreateRegistryAccessor(productInformation.TelvonexProductType);
            return registryAccessor.GetInteger(RegistryValueName.UserIdGeneration);
        }

        public string GetTrialUserId()
        {
            var registryAccessor = CreateRegistryAccessor(productInformation.TelvonexProductType);
            return registryAccessor.GetString(RegistryValueName.TrialUserId);
        }

        public int? GetChangeCountTrialUserId()
        {
            var registryAccessor = CreateRegistryAccessor(productInformation.TelvonexProductType);
            return registryAccessor.GetInteger(RegistryValueName.ChangeCountTrialUserId);
        }

        public int? GetChangeCountHardwareHashes()
        {
            var registryAccessor = CreateRegistryAccessor(productInformation.TelvonexProductType);
            return registryAccessor.GetInteger(RegistryValueName.ChangeCountHardwareHashes);
        }

        /// <summary>
        /// Returns only the hash strings in index order, stopping at the first missing index.
        /// </summary>
        public string[] GetHardwareHashes()
        {
            var registryAccessor = CreateRegistryAccessor(productInformation.TelvonexProductType);
            return GetHardwareHashes(registryAccessor).Select(x => x.Value).ToArray();
        }

        /// <summary>
        /// Server reads only its own key, defaulting to true. Client reads the current user's
        /// client key first and falls back to the local client base path only when that value is
        /// absent.
        /// </summary>
        public bool GetTelemetryEnabled()
        {
            // Note that a ClientInitializer may have banned telemetry from the server
            // by settings this value to false in the Client key
            if (productInformation.TelvonexProductType == TelvonexProductType.Server)
            {
                var registryAccessor = CreateRegistryAccessor(TelvonexProductType.Server);
                return registryAccessor.GetBoolean(RegistryValueName.MayShareAnonymousData, true);
            }

            var registryAccessorClient = CreateRegistryAccessor(TelvonexProductType.Client);

            // No default is passed here, so a missing value comes back null and leads to the local
            // fallback below.
            var telemetryEnabledInClient = registryAccessorClient.GetBoolean(RegistryValueName.MayShareAnonymousData);
            if (telemetryEnabledInClient is null)
            {
                // Client not installed on this machine?
                // Look in registry root. This settings is part of the ClientInitializer and CameraStationCreateClientInitializer,
                // which lets central admins disable telemetering for an entire organization.
                var registryAccessorLocal = registryAccessorFactory.CreateLocal(knownRegistryPaths.ClientBasePath);
                return registryAccessorLocal.GetBoolean(RegistryValueName.MayShareAnonymousData, true);
            }

            // The value cannot be null at this point; GetValueOrDefault only unwraps it.
            return telemetryEnabledInClient.GetValueOrDefault();
        }

        /// <summary>
        /// Writes to the running product's location, the same place GetBooleanValue reads from.
        /// </summary>
        public void SetValue(string valueName, bool value)
        {
            var registryAccessor = CreateRegistryAccessor(productInformation.TelvonexProductType);
            registryAccessor.Set(valueName, value);
        }

        public void SetUserId(string value)
        {
            var registryAccessor = CreateRegistryAccessor(productInformation.TelvonexProductType);
            registryAccessor.Set(RegistryValueName.UserId, value);
        }

        public void SetUserIdGeneration(int value)
        {
            var registryAccessor = CreateRegistryAccessor(productInformation.TelvonexProductType);
            registryAccessor.Set(RegistryValueName.UserIdGeneration, value);
        }

        public void SetTrialUserId(string value)
        {
            var registryAccessor = CreateRegistryAccessor(productInformation.TelvonexProductType);
            registryAccessor.Set(RegistryValueName.TrialUserId, value);
        }

        public void SetChangeCountTrialUserId(int value)
        {
            var registryAccessor = CreateRegistryAccessor(productInformation.TelvonexProductType);
            registryAccessor.Set(RegistryValueName.ChangeCountTrialUserId, value);
        }

        public void SetChangeCountHardwareHashes(int value)
        {
            var registryAccessor = CreateRegistryAccessor(productInformation.TelvonexProductType);
            registryAccessor.Set(RegistryValueName.ChangeCountHardwareHashes, value);
        }

        /// <summary>
        /// The old run is deleted first so that a shorter new list leaves no stale higher indices
        /// behind. Example: three stored hashes replaced by two values leave only
        /// Telemetry.HardwareHash.0 and Telemetry.HardwareHash.1.
        /// </summary>
        public void SetHardwareHashes(IEnumerable<string> values)
        {
            var registryAccessor = CreateRegistryAccessor(productInformation.TelvonexProductType);

            DeleteAllHardwareHashes(registryAccessor);

            int valueIndex = 0;
            foreach (var value in values)
            {
                registryAccessor.Set(GetHardwareHashValueName(valueIndex++), value);
            }
        }

        /// <summary>
        /// For a Client this writes the current user's client key, which GetTelemetryEnabled checks
        /// before the local fallback.
        /// </summary>
        public void SetTelemetryEnabled(bool value)
        {
            var registryAccessor = CreateRegistryAccessor(productInformation.TelvonexProductType);
            registryAccessor.Set(RegistryValueName.MayShareAnonymousData, value);
        }

        /// <summary>
        /// Lazy scan yielding name and value pairs from index 0 upward; it stops at the first index
        /// whose string is null, so hashes after a gap are never returned, and each enumeration
        /// reads the registry again.
        /// </summary>
        private static IEnumerable<(string Name, string Value)> GetHardwareHashes(IRegistryAccessor registryAccessor)
        {
            int index = 0;
            while (true)
            {
                string valueName = GetHardwareHashValueName(index++);
                string value = registryAccessor.GetString(valueName);
                if (value is null)
                    break;

                yield return (Name: valueName, Value: value);
            }
        }

        /// <summary>
        /// Uses the same stop rule as the read scan: values are deleted from index 0 until the
        /// first missing one, and any value after that gap is left in place.
        /// </summary>
        private static void DeleteAllHardwareHashes(IRegistryAccessor registryAccessor)
        {
            int index = 0;
            while (true)
            {
                string valueName = GetHardwareHashValueName(index++);

                var value = registryAccessor.GetString(valueName);
                if (value is null)
                    break;

                registryAccessor.DeleteValue(valueName);
            }
        }

        /// <summary>
        /// Example: index 2 gives "Telemetry.HardwareHash.2".
        /// </summary>
        private static string GetHardwareHashValueName(int index) =>
            $"{RegistryValueName.HardwareHash}.{index}";

        /// <summary>
        /// Any product type other than Server or Client throws the exception built by
        /// Asserter.FailException.
        /// </summary>
        private IRegistryAccessor CreateRegistryAccessor(TelvonexProductType productType)
        {
            switch (productType)
            {
                case TelvonexProductType.Server:
                    return registryAccessorFactory.CreateLocal(knownRegistryPaths.ServerBasePath);
                case TelvonexProductType.Client:
                    return registryAccessorFactory.CreateCurrentUser(knownRegistryPaths.ClientBasePath);
                default:
                    throw Asserter.FailException("Unknown product type");
            }
        }
    }
}
