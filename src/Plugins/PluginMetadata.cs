/*
 * Describes a plugin as read from its metadata JSON: identity, version, commands, report files,
 * feature toggles and lifecycle. Json.NET builds it through the constructor, and ItemRequired
 * Always makes every property mandatory unless a property overrides that. With makes a changed
 * copy, and ToPluginContext reduces it to name and version.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Telvonex.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace CA.Core.Plugins
{
	[JsonObject(ItemRequired = Required.Always)]
	public class PluginMetadata
	{
		public PluginMetadata(string id, string name, Version version, PluginMetadataCommands commands, IReadOnlyList<PluginMetadataSystemReportFile> systemReportFiles,
							  IReadOnlyList<string> featureToggles, PluginMetadataLifecycle lifecycle)
		{
			Id = id;
			Name = name;
			Version = version;
			Commands = commands;
			SystemReportFiles = systemReportFiles;
			FeatureToggles = featureToggles;
			Lifecycle = lifecycle;
		}

		public string Id { get; }

		public string Name { get; }

		public Version Version { get; }

		public PluginMetadataCommands Commands { get; }

		/// <summary>
		/// These two may be absent from the JSON, leaving them null.
		/// </summary>
		[JsonProperty(Required = Required.Default)]
		public IReadOnlyList<PluginMetadataSystemReportFile> SystemReportFiles { get; }

		[JsonProperty(Required = Required.Default)]
		public IReadOnlyList<string> FeatureToggles { get; }

		/// <summary>
		/// Read as the enum's name; when absent, Populate fills in StartStop from DefaultValue
		/// instead of the enum's zero value.
		/// </summary>
		[JsonProperty(Required = Required.Default, DefaultValueHandling = DefaultValueHandling.Populate)]
		[JsonConverter(typeof(StringEnumConverter))]
		[DefaultValue(PluginMetadataLifecycle.StartStop)]
		public PluginMetadataLifecycle Lifecycle { get; }

		public override string ToString()
		{
			// Example: name "Foo", id "f1", version 1.2.0 gives "Foo (f1) v1.2.0".
			return $"{Name} ({Id}) v{Version}";
		}

		/// <summary>
		/// Builds a copy, passing each current property to the matching argument's Or, so only the
		/// values the caller sets change.
		/// </summary>
		public PluginMetadata With(With<string> id = default, With<string> name = default, With<Version> version = default,
								   With<PluginMetadataCommands> commands = default, With<IReadOnlyList<PluginMetadataSystemReportFile>> systemReportFiles = default,
								   With<IReadOnlyList<string>> featureToggles = default, With<PluginMetadataLifecycle> lifecycle = default)
		{
			return new PluginMetadata(id.Or(Id), name.Or(Name), version.Or(Version), commands.Or(Commands),
				systemReportFiles.Or(SystemReportFiles), featureToggles.Or(FeatureToggles), lifecycle.Or(Lifecycle));
		}

		public PluginContext ToPluginContext()
		{
			return new PluginContext(Name, Version);
		}
	}
}
