/*
 * Imports runbook run documents into the destination. Runs older than the context's cutoff are
 * dropped, and each run's references to projects, snapshots, environments, tasks, runbooks,
 * tenants and frozen processes are rewritten through the identity map. Filter runs first on the
 * raw source document. Convert then builds on the base conversion and returns null when any
 * required reference could not be mapped. Destination documents are keyed by creation time and
 * name, so Convert keeps an existing run's Created value to keep that key stable.
 */
using System.Linq;
using FluentValidation;
using Octopus.Core.Model.Projects;
using Octopus.Core.Model.Users;
using Octopus.Migrator.Core.ImportProcess;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Tenants;
using Octopus.Shared.Util;

namespace Octopus.Migrator.Core.DocumentImporters
{
    public class RunbookRunImporter : ExecutionImporter<RunbookRun>
    {
        public RunbookRunImporter(IValidator<RunbookRun> validator, Diagnostics.ISystemLog systemLog)
            : base(validator, systemLog)
        {
        }
        public override string GetKeyForDestination(RunbookRun destination)
        {
            // Two runs with the same name are told apart only by their creation time in ticks.
            return MakeKey(destination.Created.UtcTicks, destination.Name);
        }

        public override bool Filter(ImportedDocument source, ImportContext context)
        {
            var document = source.Import<RunbookRun>();

            // A run created exactly at the cutoff is kept; only strictly older runs are counted as
            // skipped and rejected.
            if (context.Oldest > document.Created)
            {
                context.Result.Increment(ReplaceStatus.SkippedTooOld, "RunbookRun");
                return false;
            }

            return true;
        }

        protected override RunbookRun Convert(ImportedDocument source, ImportContext context, string destinationId, RunbookRun? existing)
        {
            var value = base.Convert(source, context, destinationId, existing);
            value.ProjectId = RemapOrLogWarning(context, value.ProjectId.Value, source.SourceId, source.SourceSpaceId).ToProjectId();
            value.RunbookSnapshotId = RemapOrLogWarning(context, value.RunbookSnapshotId, source.SourceId, source.SourceSpaceId);
            value.EnvironmentId = RemapOrLogWarning(context, value.EnvironmentId.Value, source.SourceId, source.SourceSpaceId).ToDeploymentEnvironmentId();
            // The manifest variable set is optional, so it is remapped with RemapOptional and is
            // left out of the missing check below.
            value.ManifestVariableSetId = context.IdentityMap.RemapOptional(source.SourceSpaceId, value.ManifestVariableSetId);
            value.TaskId = RemapOrLogWarning(context, value.TaskId, source.SourceId, source.SourceSpaceId);
            value.RunbookId = RemapOrLogWarning(context, value.RunbookId, source.SourceId, source.SourceSpaceId);
            value.TenantId = RemapOrLogWarning(context, value.TenantId?.Value, source.SourceId, source.SourceSpaceId).ToTenantId();

            // Only a present frozen process id is remapped; a null one stays null and does not
            // stop the import.
            if (value.FrozenRunbookProcessId != null)
            {
                value.FrozenRunbookProcessId = RemapOrLogWarning(context, value.FrozenRunbookProcessId, source.SourceId, source.SourceSpaceId);
            }

            if (existing != null)
            {
                // Reusing the existing creation time keeps the destination key unchanged when a
                // run is imported again.
                value.Created = existing.Created;
            }

            if (string.IsNullOrEmpty(value.DeployedBy))
            {
                value.DeployedBy = User.SystemUser.Username;
                SystemLog.Warn($"  RunbookRun '{value.Name}' ({source.SourceId}) was missing the DeployedBy username so it has been set as the SystemUser");
            }

            // Collects the labels of required references that are null after remapping; tenant,
            // manifest variable set and frozen process are optional and not checked.
            var missing = new[]
            {
                    (x: value.ProjectId?.Value, name: "project"),
                    (x: value.RunbookSnapshotId, name: "runbookSnapshot"),
                    (x: value.EnvironmentId?.Value, name: "environment"),
                    (x: value.TaskId, name: "task"),
                    (x: value.RunbookId, name: "runbook"),
                }
                    .Where(x => x.x == null)
                    .Select(x => x.name)
                    .ToArray();

            if (missing.Length != 0)
            {
                SystemLog.Warn($"  Skipping {source.SourceId} because it is missing: " + missing.AndList());
                // Returns null instead of a run, so this document produces no destination run; the
                // warning lists each missing label.
                return null!;
            }

            return value;
        }
    }
}
