/*
 * Turns metadata JSON, given as text or as metadata.json in a component directory, into
 * ComponentMetadata. Every failure path logs a warning and returns null instead of throwing:
 * deserialization errors are collected, then a rule on the status command is checked. The
 * directory overloads differ only in whether a missing file is logged and whether read exceptions
 * are caught.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Telvonex.Core.DependencyInjection;
using Telvonex.Core.Logging;
using JetBrains.Annotations;
using Newtonsoft.Json;

namespace CA.Core.Components
{
    [SingleInstance]
    public class ComponentMetadataParser : IComponentMetadataParser
    {
        public ComponentMetadata ParseMetadata([NotNull] string metadataContent)
        {
            // Blank input returns null without a log entry.
            if (string.IsNullOrWhiteSpace(metadataContent))
            {
                return null;
            }

            try
            {
                var errors = new List<string>();

                var metadata = JsonConvert.DeserializeObject<ComponentMetadata>(metadataContent, new JsonSerializerSettings
                {
                    Error = (_, args) =>
                    {
                        errors.Add(args.ErrorContext.Error.Message);
                        args.ErrorContext.Handled = true;
                    },
                });

                // If metadata or Commands is null, the lifted comparison with false is false, so
                // no message is added here.
                if (metadata?.Commands?.GetStatus == null && metadata?.Commands?.UseNatsStatus == false)
                {
                    errors.Add("Component metadata must define a getStatus command unless NATS status is enabled.");
                }

                // Any collected error discards the partly built object.
                if (errors.Any())
                {
                    Log.Warn("Error when trying to deserialize component metadata. {0}", string.Join(Environment.NewLine, errors));
                    return null;
                }
                
                return metadata;
            }
            catch (Exception ex) when (ex.IsNotFatal())
            {
                Log.Warn($"Error when trying to deserialize component metadata. {ex}");
            }

            return null;
        }

        public ComponentMetadata ParseMetadata([NotNull] DirectoryInfo componentDirectory)
        {
            var content = GetMetadataContent(componentDirectory, logIfMissing: true);

            if (content != null)
            {
                return ParseMetadata(content);
            }

            return null;
        }

        /// <summary>
        /// Also catches exceptions from reading the file, such as I/O errors, which the other
        /// directory overload lets through.
        /// </summary>
        public ComponentMetadata ParseMetadataIfExists([NotNull] DirectoryInfo componentDirectory)
        {
            try
            {
                var content = GetMetadataContent(componentDirectory, logIfMissing: false);
                return content == null
                    ? null
                    : ParseMetadata(content);
            }
            catch (Exception ex) when (ex.IsNotFatal())
            {
                Log.Warn($"Error when trying to parse component metadata. {ex}");
                return null;
            }
        }

        private static string GetMetadataContent(DirectoryInfo componentDirectory, bool logIfMissing)
        {
            // The file must sit directly in the component directory under the fixed name
            // metadata.json.
            var metadataFilePath = Path.Combine(componentDirectory.FullName, "metadata.json");

            if (File.Exists(metadataFilePath))
            {
                return File.ReadAllText(metadataFilePath);
            }

            if (logIfMissing)
            {
                Log.Warn($"No metadata file found in {componentDirectory.FullName}");
            }

            return null;
        }
    }
}
