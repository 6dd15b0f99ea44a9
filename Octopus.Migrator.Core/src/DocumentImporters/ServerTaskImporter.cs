/*
 * Imports server tasks, skipping any whose id does not start with "ServerTask", any named "delete"
 * or "backup", and completed tasks older than the context's cutoff. Source and destination tasks
 * are matched by a key built from name, log token, queue time, description and every argument
 * whose name does not end in id or ids, so remapped ids do not change the key. A matched task is
 * returned unchanged. A new one gets its environment, tenant, project and runbook ids and its
 * id-valued arguments remapped, and the rewritten arguments are serialized with settings prepared
 * in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Octopus.Core.Model.ServerTasks;
using Octopus.Core.RelationalStorage;
using Octopus.Core.Security.MasterKey;
using Octopus.Core.Validation;
using Octopus.Migrator.Core.ImportProcess;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Shared.Util;
using Octopus.Time;

namespace Octopus.Migrator.Core.DocumentImporters
{
    public class ServerTaskImporter : ConventionBasedImporter<ServerTask>
    {
        /// <summary>
        /// Built with the relational storage serializer settings and master key encryption, and
        /// used to write back the rewritten task arguments.
        /// </summary>
        readonly JsonSerializer serializer;
        readonly Time.IClock clock;

        /// <summary>
        /// Compared with the source document's name, ignoring case.
        /// </summary>
        readonly string[] tasksToIgnore =
        {
            "delete",
            "backup"
        };

        public ServerTaskImporter(IDocumentValidator<ServerTask> validator, IMasterKeyEncryption masterKeyEncryption, IRelationalStorageSerializerSettingsInitializer serializerInitializer, Diagnostics.ISystemLog systemLog, IClock clock) : base(systemLog, validator)
        {
            this.clock = clock;
            var config = new JsonSerializerSettings();
            serializerInitializer.Initialize(config, masterKeyEncryption);
            serializer = JsonSerializer.Create(config);
        }

        public override KeyAndOwner? GetKeyForSource(ImportedDocument source, ImportContext context)
        {
            var document = source.Import<ServerTask>();
            return new KeyAndOwner { Key = new IdentityKey(source.SourceSpaceId, MakeKey(document)), OwnerId = null };
        }

        public override bool Filter(ImportedDocument source, ImportContext context)
        {
            if (!source.SourceId.StartsWith("ServerTask", StringComparison.OrdinalIgnoreCase))
            {
                SystemLog.WarnFormat("Unusual server task Id " + source.SourceId);
                return false;
            }

            if (tasksToIgnore.Any(taskName => string.Equals(source.Name, taskName, StringComparison.OrdinalIgnoreCase)))
                return false;

            var document = source.Import<ServerTask>();

            // Tasks with no completion time are never skipped as too old.
            if (document.CompletedTime != null && context.Oldest > document.CompletedTime)
            {
                context.Result.Increment(ReplaceStatus.SkippedTooOld, "ServerTask");
                return false;
            }

            return true;
        }

        public override string GetKeyForDestination(ServerTask destination)
        {
            return MakeKey(destination);
        }

        string MakeKey(ServerTask task)
        {
            // Despite the variable name, these are the arguments kept in the key: those whose
            // lowercased names do not end in "id" or "ids".
            var propertiesToIgnore = task.Arguments.Properties()
                .Where(x => !x.Name.ToLowerInvariant().EndsWith("id") && !x.Name.ToLowerInvariant().EndsWith("ids"));

            // Queue time ticks are reduced modulo the constant, so any ticks value below it is
            // used as is; name, token and description are joined directly with the kept arguments.
            return $"{task.Name}_{task.LogDifferentiationToken}_{task.QueueTime.UtcTicks % 3153600000000000}{task.Description}{string.Join(",", propertiesToIgnore.Select(x => x.ToString()))}";
        }

        protected override ServerTask Convert(ImportedDocument source, ImportContext context, string destinationId, ServerTask? existing)
        {
            // We can't migrate historical tasks, so if we match one by id or name, we just return it
            if (existing != null)
                return existing;

            var value = base.Convert(source, context, destinationId, null);
            value.EnvironmentId = context.IdentityMap.RemapOptional(source.SourceSpaceId, value.EnvironmentId);
            value.TenantId = context.IdentityMap.RemapOptional(source.SourceSpaceId, value.TenantId);
            value.ProjectId = context.IdentityMap.RemapOptional(source.SourceSpaceId, value.ProjectId);
            value.RunbookId = context.IdentityMap.RemapOptional(source.SourceSpaceId, value.RunbookId);

            // A missing or empty name becomes "ST" followed by the clock's current UTC ticks.
            value.Name = string.IsNullOrEmpty(value.Name) ? "ST" + clock.GetUtcTime().UtcTicks : value.Name;
            value.Description ??= string.Empty;

            var kv = value.Arguments.Properties().Select(a => new { a.Name, a.Value }).ToDictionary(x => x.Name, x => x.Value);

            var newKeyValuePairs = new Dictionary<string, object?>();
            foreach (var entry in kv)
            {
                var name = entry.Key;
                var errorSuffix = $"{source.SourceId} argument with key {entry.Key}";
                // Only names ending in "Id" or "Ids" with exactly that casing are remapped; for
                // example, "ProjectId" is remapped but "projectid" is copied unchanged.
                if (name.EndsWith("Id", StringComparison.Ordinal))
                {
                    var previousId = entry.Value.ToObject<string>();
                    var remappedId = RemapOrLogWarning(context, previousId!, errorSuffix, source.SourceSpaceId);

                    newKeyValuePairs.Add(name, remappedId);
                    SystemLog.VerboseFormat(" ServerTask {0} replaced {1} with {2}", value.Id, previousId, remappedId);
                }
                else if (name.EndsWith("Ids", StringComparison.Ordinal))
                {
                    // A single string is treated as a one-element list; any other token type
                    // yields null, and null is then stored for that argument.
                    string[]? previousStrings = ReadSingleStringOrArray(entry.Value);

                    var remappedIds = previousStrings?
                        .Select(x => RemapOrLogWarning(context, x, errorSuffix, source.SourceSpaceId))
                        .ToArray();

                    newKeyValuePairs.Add(entry.Key, remappedIds);
                }
                else
                {
                    newKeyValuePairs.Add(entry.Key, entry.Value);
                }
            }

            value.ChangeArguments(newKeyValuePairs, serializer);
            return value;
        }

        /// <summary>
        /// Arrays become string arrays and a lone string becomes a one-element array; anything
        /// else, such as a number or a null token, gives null.
        /// </summary>
        private static string[]? ReadSingleStringOrArray(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Array:
                    return token.ToObject<string[]>();
                case JTokenType.String:
                    return new[] { token.ToString() };
                default:
                    return null;
            }
        }
    }
}
