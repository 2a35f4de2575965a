/*
 * Immutable description of a component, built by Newtonsoft.Json through the constructor, which
 * binds JSON keys to parameters by name. The class-level ItemRequired makes every property a
 * required, non-null key except those marked Required.Default. With copies the instance with
 * chosen properties replaced, and ToComponentContext reduces it to identity and version.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.ComponentModel;
using Telvonex.Core;

namespace CA.Core.Components
{
    [JsonObject(ItemRequired = Required.Always)]
    public class ComponentMetadata
    {
        public ComponentMetadata(string id, IReadOnlyList<string> previousIds, string name, Version version,
                                 ComponentMetadataCommands commands, IReadOnlyList<ComponentMetadataSystemReportFile> systemReportFiles, 
                                 IReadOnlyList<string> featureToggles, ComponentMetadataLifecycle lifecycle,
                                 bool initialDisabledStatus, IReadOnlyList<string> requirements)
        {
            Id = id;
            // Replacing null keeps PreviousIds non-null both for JSON input and for direct
            // construction, including copies made by With.
            PreviousIds = previousIds ?? Array.Empty<string>();
            Name = name;
            Version = version;
            Commands = commands;
            // SystemReportFiles and FeatureToggles are stored as given, so an absent key leaves
            // them null, unlike PreviousIds and Requirements.
            SystemReportFiles = systemReportFiles;
            FeatureToggles = featureToggles;
            Lifecycle = lifecycle;
            InitialDisabledStatus = initialDisabledStatus;
            Requirements = requirements ?? Array.Empty<string>();
        }

        /// <summary>
        /// Required by ItemRequired: a missing or null Id makes deserialization report an error.
        /// </summary>
        public string Id { get; }

        [JsonProperty(Required = Required.Default, DefaultValueHandling = DefaultValueHandling.Populate)]
        [DefaultValue(new string[] {})]
        public IReadOnlyList<string> PreviousIds { get; }

        public string Name { get; }
        public Version Version { get; }
        public ComponentMetadataCommands Commands { get; }

        [JsonProperty(Required = Required.Default)]
        public IReadOnlyList<ComponentMetadataSystemReportFile> SystemReportFiles { get; }

        [JsonProperty(Required = Required.Default)]
        public IReadOnlyList<string> FeatureToggles { get; }

        /// <summary>
        /// Written and read as the enum name; an absent key yields StartStop.
        /// </summary>
        [JsonProperty(Required = Required.Default, DefaultValueHandling = DefaultValueHandling.Populate)]
        [DefaultValue(ComponentMetadataLifecycle.StartStop)]
        [JsonConverter(typeof(StringEnumConverter))]
        public ComponentMetadataLifecycle Lifecycle { get; }

        /// <summary>
        /// An absent key yields false.
        /// </summary>
        [JsonProperty(Required = Required.Default, DefaultValueHandling = DefaultValueHandling.Populate)]
        [DefaultValue(false)]
        public bool InitialDisabledStatus { get; }

        /// <summary>
        /// Optional; an absent key gives an empty list (the constructor replaces null), like
        /// PreviousIds.
        /// </summary>
        [JsonProperty(Required = Required.Default)]
        [DefaultValue(new string[] {})]
        public IReadOnlyList<string> Requirements { get; }

        /// <summary>
        /// For Name "Agent", Id "agent" and Version 1.2.0 this gives "Agent (agent) v1.2.0".
        /// </summary>
        public override string ToString()
        {
            return $"{Name} ({Id}) v{Version}";
        }

        /// <summary>
        /// Each argument left at default keeps the current value, since Or receives the current
        /// property as its fallback; disabled maps to InitialDisabledStatus. The copy goes through
        /// the constructor again, so a null previousIds or requirements becomes an empty list.
        /// </summary>
        public ComponentMetadata With(
            With<string> id = default,
            With<IReadOnlyList<string>> previousIds = default,
            With<string> name = default,
            With<Version> version = default,
            With<ComponentMetadataCommands> commands = default,
            With<IReadOnlyList<ComponentMetadataSystemReportFile>> systemReportFiles = default,
            With<IReadOnlyList<string>> featureToggles = default,
            With<ComponentMetadataLifecycle> lifecycle = default,
            With<bool> disabled = default,
            With<IReadOnlyList<string>> requirements = default)
        {
            return new ComponentMetadata(
                id.Or(Id),
                previousIds.Or(PreviousIds), 
                name.Or(Name),
                version.Or(Version),
                commands.Or(Commands),
                systemReportFiles.Or(SystemReportFiles),
                featureToggles.Or(FeatureToggles),
                lifecycle.Or(Lifecycle),
                disabled.Or(InitialDisabledStatus),
                requirements.Or(Requirements));
        }

        /// <summary>
        /// Only Id, Name and Version are carried over.
        /// </summary>
        public ComponentContext ToComponentContext()
        {
            return new ComponentContext(Id, Name, Version);
        }
    }
}
