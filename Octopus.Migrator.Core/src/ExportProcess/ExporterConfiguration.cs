/*
 * Holds the settings for one export run: the target directory, the master-key encryption, the JSON
 * serializer settings, whether task logs are included, whether the directory is cleaned, and how
 * inline scripts are handled. The constructor checks the directory, encryption and serializer
 * settings and fails at once if any is missing. All fields are readonly, so the values cannot
 * change after construction. ToString writes one line per setting but leaves out the encryption
 * and serializer settings.
 */
using System;
using System.Text;
using Newtonsoft.Json;
using Octopus.Core.Security.MasterKey;

namespace Octopus.Migrator.Core.ExportProcess
{
    public class ExporterConfiguration
    {
        public enum InlineScriptBehaviour
        {
            CopyToFiles,
            ExtractToFiles,
            LeaveInline
        }

        public readonly string Directory;
        public readonly IMasterKeyEncryption Encryption;
        public readonly JsonSerializerSettings JsonSettings;
        public readonly bool IncludeTaskLogs;
        public readonly bool CleanDirectory;
        public readonly InlineScriptBehaviour InlineScriptHandling;

        public ExporterConfiguration(string directory, IMasterKeyEncryption encryption, JsonSerializerSettings jsonSerializerSettings, bool includeTaskLogs,  bool cleanDirectory, InlineScriptBehaviour inlineScriptHandling)
        {
            // A directory of only whitespace is rejected as well as null or empty.
            if (string.IsNullOrWhiteSpace(directory)) throw new ArgumentException("The parameter 'directory' cannot be empty.", "directory");
            Directory = directory;
            // These throw expressions make a null encryption or null serializer settings fail here
            // instead of later, when they are first used.
            Encryption = encryption ?? throw new ArgumentNullException("encryption");
            JsonSettings = jsonSerializerSettings ?? throw new ArgumentNullException("jsonSerializerSettings");
            CleanDirectory = cleanDirectory;
            IncludeTaskLogs = includeTaskLogs;
            InlineScriptHandling = inlineScriptHandling;
        }

        public override string ToString()
        {
            // The output gives four lines, one per plain setting, each ending in a line break.
            var sb = new StringBuilder();
            sb.AppendLine($"Inline Script Handling: {InlineScriptHandling}");
            sb.AppendLine($"Include Task Logs: {IncludeTaskLogs}");
            sb.AppendLine($"Export Directory: {Directory}");
            sb.AppendLine($"Clean Directory: {CleanDirectory}");
            return sb.ToString();
        }
    }
}
