/*
 * Reads plugin metadata JSON, either from a string or from the metadata.json file in a plugin
 * folder. Any deserialization problem is logged as a warning and gives null instead of an
 * exception. Callers therefore only need to check for null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Telvonex.Core.DependencyInjection;
using Telvonex.Core.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace CA.Core.Plugins
{
	[SingleInstance]
	public class PluginMetadataParser : IPluginMetadataParser
	{
		public PluginMetadata ParseMetadata(string metadataContent)
		{
			try
			{
				var errors = new List<string>();
				// The Error handler records each message and marks it handled, so Json.NET keeps
				// going and collects every problem in one pass instead of stopping at the first.
				var metadata = JsonConvert.DeserializeObject<PluginMetadata>(
					metadataContent, new JsonSerializerSettings
					{
						Error = (_, args) =>
						{
							errors.Add(args.ErrorContext.Error.Message);
							args.ErrorContext.Handled = true;
						}
					});

				// A partly filled object could still come back, so any recorded error discards the
				// result.
				if (errors.Any())
				{
					Log.Warn("Error when trying to deserialize plugin metadata. {0}", string.Join(Environment.NewLine, errors));
					return null;
				}

				return metadata;
			}
			catch (Exception error) when (error.IsNotFatal())
			{
				Log.Warn($"Error when trying to deserialize plugin metadata. {error}");
			}

			return null;
		}

		/// <summary>
		/// Returns null both when the folder has no metadata.json and when its content does not
		/// parse.
		/// </summary>
		public PluginMetadata ParseMetadata(DirectoryInfo pluginDirectory)
		{
			var metadataContent = GetMetadataContent(pluginDirectory);
			return metadataContent != null ? ParseMetadata(metadataContent) : null;
		}

		private static string GetMetadataContent(DirectoryInfo pluginDirectory)
		{
			var metadataPath = Path.Combine(pluginDirectory.FullName, "metadata.json");
			if (File.Exists(metadataPath))
			{
				return File.ReadAllText(metadataPath);
			}

			Log.Warn($"No metadata file found in {pluginDirectory.FullName}");
			return null;
		}
	}
}
