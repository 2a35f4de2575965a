/*
 * Static facade over one telemetry instance and a registry store, both set by the constructor when
 * the singleton is created. Construction reads the Telemetry registry value and passes the enabled
 * or disabled state on to the instance. Two registry flags record whether that state has already
 * been announced, so the first call after a change passes false and later calls pass true. Enable
 * and Disable keep the same flags in step at runtime. The event methods add the log context, turn
 * enum keys into strings and forward to the instance. Before construction they do nothing, because
 * the instance is null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Telvonex.Core.Logging;
using Telvonex.Core.Logging.Loggers;
using Castle.Core;
using CA.Core.ApplicationSettings;
using CA.Core.OS;
using CA.Core.Telemetring.Models;
using CA.Core.Telemetring.Private;

namespace CA.Core.Telemetring
{
    [Singleton]
    public class Telemetry
    {
        /// <summary>
        /// Shared by all static members and set only by the constructor, so the registry helpers
        /// work only after construction.
        /// </summary>
        private static ITelemetryRegistryIO telemetryRegistryIO;
        private static readonly TimeSpan TelemetryDevicesSentMinimumWaitTime = TimeSpan.FromMinutes(30);

        /// <summary>
        /// Registry value names. TelemetryKeyName holds the on or off choice. The two Sent values
        /// record whether the instance was already told about the current disabled or enabled
        /// state.
        /// </summary>
        public const string TelemetryKeyName = "Telemetry";
        public const string TelemetryDataSentKey = "TelemetryDataSent";
        public const string TelemetrySentDisableMessage = "TelemetrySentDisableMessage";
        public const string TelemetrySentEnabledMessage = "TelemetrySentEnableMessage";
        /// <summary>
        /// Null until construction. Every forwarding call uses ?., so events sent before then are
        /// dropped.
        /// </summary>
        static Telvonex.Telemetry.ITelemetryInstance telemetryInstance;

        public Telemetry(IProductInformation productInformation, ITelemetryRegistryIO telemetryRegistryIO,
            Telvonex.Telemetry.ITelemetryInstance telemetryInstance)
        {
            // Static fields set from an instance constructor; a later construction would replace
            // them for all callers.
            Telemetry.telemetryRegistryIO = telemetryRegistryIO;
            Telemetry.telemetryInstance = telemetryInstance;
            HandlingInitilizeSettings(productInformation.TelvonexProductType);
        }
        /// <summary>
        /// Gets if telemetry is enabled
        /// </summary>
        public static bool IsEnabled => telemetryInstance != null && telemetryInstance.IsEnabled;

        /// <summary>
        /// Gets if telemetry is initialized
        /// </summary>
        public static bool IsInitialized => telemetryInstance != null;

        /// <summary>
        /// Throws before initialization. If the registry says disabled, this is a state change: the
        /// instance gets false, the registry is switched on, the enabled flag is set and the
        /// disabled flag is cleared. If telemetry is already enabled, the instance only gets true
        /// and the registry is left as it is.
        /// </summary>
        public static void Enable()
        {
            if (!IsInitialized)
            {
                throw new InvalidOperationException("Telemetry is not initlized");
            }

            if (!GetRegistry(TelemetryKeyName))
            {
                telemetryInstance?.Enable( enableDisableMethodCall: false);
                SetRegistry(TelemetryKeyName, true);
                SetRegistry(TelemetrySentEnabledMessage, true);
                if (GetRegistry(TelemetrySentDisableMessage))
                {
                    SetRegistry(TelemetrySentDisableMessage, false);
                }
            }
            else
            {
                telemetryInstance?.Enable( enableDisableMethodCall: true);
            }
        }

        /// <summary>
        /// Mirror of Enable. A real switch off passes false, sets the disabled flag and clears the
        /// enabled flag. If telemetry is already off, only Disable(true) is called.
        /// </summary>
        public static void Disable()
        {
            if (!IsInitialized)
            {
                throw new InvalidOperationException("Telemetry is not initlized");
            }

            if (GetRegistry(TelemetryKeyName))
            {
                telemetryInstance?.Disable(enableDisableMethodCall: false);
                SetRegistry(TelemetryKeyName, false);
                SetRegistry(TelemetrySentDisableMessage, true);
                if (GetRegistry(TelemetrySentEnabledMessage))
                {
                    SetRegistry(TelemetrySentEnabledMessage, false);
                }
            }
            else
            {
                telemetryInstance?.Disable(enableDisableMethodCall: true);
            }
        }

        /// <summary>
        /// Adds LogContext to the caller's dictionary. Passing a dictionary that already holds that
        /// key, for example one sent before, makes Add throw.
        /// </summary>
        public static void Event(TelemetryCategory category, string eventName,
            IDictionary<TelemetryProperty, string> properties = null, bool flush = false, bool limitBypass = false, bool feedbackBypass = false)
        {
            if (properties == null)
            {
                properties = new Dictionary<TelemetryProperty, string>();
            }

            // Uses an empty string rather than null when no log context is active.
            properties.Add(TelemetryProperty.LogContext, StackedLogContext.CurrentText ?? string.Empty);

            // Enum keys are converted to their names. A requested flush runs after the event is
            // queued.
            telemetryInstance?.Event(
                    category.ToString(),
                    eventName,
                    properties?.ToDictionary(k => k.Key.ToString(), v => v.Value),
                    limitBypass, feedbackBypass 
                );

            if (flush)
            {
                telemetryInstance?.Flush();
            }
        }

        /// <summary>
        /// Same path as Event, but the caller chooses string keys and no log context is added.
        /// </summary>
        public static void EventDynamicKey(TelemetryCategory category, string eventName,
            IDictionary<string, string> properties = null, bool flush = false, bool limitBypass = false, bool feedbackBypass = false)
        {
            if (properties == null)
            {
                properties = new Dictionary<string, string>();
            }
            telemetryInstance?.Event(
                    category.ToString(),
                    eventName,
                    properties,
                    limitBypass,
                    feedbackBypass
                );

            if (flush)
            {
                telemetryInstance?.Flush();
            }
        }

        /// <summary>
        /// Sent as a Program/ViewPage event, with the page name as the path and the category name
        /// as the action.
        /// </summary>
        public static void PageView(PageCategory category, string name)
        {
            Event(
                TelemetryCategory.Program,
                TelemetryEvent.ViewPage,
                new Dictionary<TelemetryProperty, string>
                {
                    {TelemetryProperty.ViewPagePath, name},
                    {TelemetryProperty.ViewPageAction, category.ToString()}
                });
        }

        /// <summary>
        /// Reported as non-fatal. Like Event, it adds LogContext to the caller's dictionary.
        /// </summary>
        public static void Exception(TelemetryCategory category, Exception e,
            IDictionary<TelemetryProperty, string> properties = null, bool flush = false, bool limitBypass = false 
            )
        {
            if (properties == null)
            {
                properties = new Dictionary<TelemetryProperty, string>();
            }

            properties.Add(TelemetryProperty.LogContext, StackedLogContext.CurrentText ?? string.Empty);

            telemetryInstance?.Exception( category.ToString(), e, isFatal: false, properties?.ToDictionary(k => k.Key.ToString(), v => v.Value), 
                limitBypass);

            if (flush)
            {
                telemetryInstance?.Flush();
            }
        }

        /// <summary>
        /// Same as Exception, except the instance is told the error is fatal.
        /// </summary>
        public static void FatalException(TelemetryCategory category, Exception e,
            IDictionary<TelemetryProperty, string> properties = null, bool flush = false, bool limitBypass = false)
        {
            if (properties == null)
            {
                properties = new Dictionary<TelemetryProperty, string>();
            }

            properties.Add(TelemetryProperty.LogContext, StackedLogContext.CurrentText ?? string.Empty);
            telemetryInstance?.Exception( category.ToString(), e, isFatal: true, properties.ToDictionary(k => k.Key.ToString(), v => v.Value), limitBypass);

            if (flush)
            {
                telemetryInstance?.Flush();
            }
        }

        /// <summary>
        /// Entities are sent one at a time in enumeration order, all with the same bypass flag and
        /// session parse id.
        /// </summary>
        public static void SendEntities(IEnumerable<TelemetryEntity> entities, bool limitBypass = false, string sessionParseId = null)
        {
            foreach (TelemetryEntity entity in entities)
            {
                SendEntity(entity, limitBypass, sessionParseId);
            }
        }

        /// <summary>
        /// A non-empty session parse id is added to the entity's own Properties, which Event then
        /// also extends with LogContext.
        /// </summary>
        public static void SendEntity(TelemetryEntity entity, bool limitBypass = false, string sessionParseId = null)
        {
            if(!string.IsNullOrEmpty(sessionParseId))
                entity.Properties.Add(TelemetryProperty.SessionParseId, sessionParseId);
            Event(entity.Category, entity.Label, entity.Properties, limitBypass: limitBypass);
        }

        /// <summary>
        /// Base64 of the SHA-256 of the UTF-8 machine identifier followed by the value, so equal
        /// inputs hash differently on different machines. String concatenation treats a null value
        /// as empty.
        /// </summary>
        public static string ComputeHash(string value)
        {
            SHA256Managed sha256Hash = new SHA256Managed();
            return Convert.ToBase64String(sha256Hash.ComputeHash(Encoding.UTF8.GetBytes(Identification.MachineIdentifier + value)));
        }

        public static string ComputeHashMachineIndependent(string value)
        {
            // A null value returns the Base64 of the literal text NULL, not a hash, and is logged
            // at debug level.
            if (value == null) {
                Log.Debug("ComputeHashMachineIndependent(string value) got NULL argument");
                return Convert.ToBase64String(Encoding.UTF8.GetBytes("NULL"));
            }
            SHA256Managed sha256Hash = new SHA256Managed();
            return Convert.ToBase64String(sha256Hash.ComputeHash(Encoding.UTF8.GetBytes(value)));
        }
        /// <summary>
        /// Returns the effective on or off state and makes sure the client-level value exists
        /// afterwards.
        /// </summary>
        private static bool ReadTelemetryKeyFromRegistry(TelvonexProductType telvonexProductType)
        {
            // Server takes control as default when reading from registry
            var isTelemetryEnabled = telemetryRegistryIO.GetBooleanValue(TelvonexProductType.Server, TelemetryKeyName, true);
            // Only on a Client does its own value override the server value; the server value is
            // the default when the client has none.
            if (telvonexProductType == TelvonexProductType.Client)
            {
                isTelemetryEnabled = telemetryRegistryIO.GetBooleanValue(TelemetryKeyName, isTelemetryEnabled);
            }
            // Create subkey so that people can easily find and disable the key
            if (!telemetryRegistryIO.IsKeySet(TelemetryKeyName))
            {
                telemetryRegistryIO.SetValue(TelemetryKeyName, isTelemetryEnabled);
            }

            return isTelemetryEnabled;
        }
        /// <summary>
        /// Four-way split on the current state and its Sent flag. The first time in a state, the
        /// instance gets false and the flag is set; after that, it gets true. Example: disabled
        /// with the flag unset gives Disable(false) and sets the flag, and the next start gives
        /// Disable(true).
        /// </summary>
        private static void HandlingInitilizeSettings(TelvonexProductType productType)
        {
            bool isTelemetryEnabled = ReadTelemetryKeyFromRegistry(productType);

            bool disabledMessageSent = telemetryRegistryIO.GetBooleanValue(TelemetrySentDisableMessage, false);

            bool enabledMessageSent = telemetryRegistryIO.GetBooleanValue(TelemetrySentEnabledMessage, false);

            if ((!isTelemetryEnabled) && !disabledMessageSent)
            {
                telemetryInstance?.Disable(false);

                telemetryRegistryIO.SetValue(TelemetrySentDisableMessage, true);
                Log.Debug("TelemetrySentDisabledMessage sent");
            }
            else if (!isTelemetryEnabled & disabledMessageSent)
            {
                telemetryInstance?.Disable(true);
            }
            else if ((isTelemetryEnabled) && !enabledMessageSent)
            {
                telemetryInstance?.Enable(false);

                telemetryRegistryIO.SetValue(TelemetrySentEnabledMessage, true);

                Log.Debug("TelemetrySentEnableMessage sent");
            }
            else if (isTelemetryEnabled & enabledMessageSent)
            {
                telemetryInstance?.Enable(true);
            }

            // Clears the opposite flag so that a later switch back counts as a new change and gets
            // the false call again.
            if ((isTelemetryEnabled & disabledMessageSent))
            {
                Log.Debug("Disable TelemetrySentDisabledMessage flag, because telemetry enabled.");

                telemetryRegistryIO.SetValue(TelemetrySentDisableMessage, false);
            }

            if ((!isTelemetryEnabled & enabledMessageSent))
            {
                Log.Debug("Disable TelemetrySentEnableMessage flag, because telemetry disabled.");

                telemetryRegistryIO.SetValue(TelemetrySentEnabledMessage, false);
            }
        }

        /// <summary>
        /// A missing value reads as false.
        /// </summary>
        private static bool GetRegistry(string keyName)
        {
            return telemetryRegistryIO.GetBooleanValue(keyName, false);
        }
        private static void SetRegistry(string keyName, bool value)
        {
            telemetryRegistryIO.SetValue(keyName, value);
        }
    }
}
