/*
 * Imports runbook snapshots, keyed by assembly time and name with the owning project as owner.
 * Snapshots assembled before the context's cutoff are dropped, and the rest have their project,
 * runbook, library variable set snapshots, frozen process and frozen variable set ids remapped.
 * When neither key nor id finds a destination match, GetExistingDestinationDocument runs Convert
 * once without an existing document to learn the remapped project and name. It then reuses the
 * newest destination snapshot with that project and name. Convert rejects a snapshot by returning
 * null when its project or runbook could not be mapped, and otherwise keeps an existing snapshot's
 * Assembled time.
 */
using System.Linq;
using FluentValidation;
using Octopus.Core.Model.Projects;
using Octopus.Core.Validation;
using Octopus.Migrator.Core.ImportProcess;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Shared.Util;

namespace Octopus.Migrator.Core.DocumentImporters
{
    // ReSharper disable once UnusedType.Global
    public class RunbookSnapshotImporter : SnapshotImporter<RunbookSnapshot, string>
    {
        public RunbookSnapshotImporter(
            IDocumentValidator<RunbookSnapshot> validator,
            Diagnostics.ISystemLog systemLog)
            : base(validator, systemLog)
        {
        }

        public override KeyAndOwner GetKeyForSource(ImportedDocument source, ImportContext context)
        {
            var runbookSnapshot = source.Import<RunbookSnapshot>();
            // The owner is the project id as it appears in the source, before any remapping.
            var ownerId = runbookSnapshot.ProjectId.Value;
            var keyString = MakeKey(runbookSnapshot.Assembled.UtcTicks, runbookSnapshot.Name);
            return new KeyAndOwner
            {
                Key = new IdentityKey(source.SourceSpaceId, keyString),
                OwnerId = ownerId
            };
        }

        public override string GetKeyForDestination(RunbookSnapshot destination)
        {
            return MakeKey(destination.Assembled.UtcTicks, destination.Name);
        }

        public override bool Filter(ImportedDocument source, ImportContext context)
        {
            var document = source.Import<RunbookSnapshot>();

            // Snapshots assembled exactly at the cutoff are kept.
            if (context.Oldest > document.Assembled)
            {
                context.Result.Increment(ReplaceStatus.SkippedTooOld, "RunbookSnapshot");
                return false;
            }

            return true;
        }

        protected override RunbookSnapshot GetExistingDestinationDocument(
            ImportedDocument source,
            ImportContext context,
            Identity identity)
        {
            var tmpRunbookSnapshot = base.GetExistingDestinationDocument(source, context, identity);
            // This trial conversion supplies the destination project id and name for the fallback
            // query; if it returns null because dependencies are missing, no fallback lookup
            // happens.
            var tmpProjectSnapshot = Convert(source, context, identity.DestinationId, null);
            // When several destination snapshots share the project and name, the most recently
            // assembled one is chosen.
            if (tmpRunbookSnapshot == null && tmpProjectSnapshot != null)
            {
                // Not matched by Key or Id. We should try finding a previously copied snapshot so we don't duplicate it
                tmpRunbookSnapshot = context.Transaction
                    .Query<RunbookSnapshot>()
                    .Where(r => r.ProjectId == tmpProjectSnapshot.ProjectId &&
                                r.Name == tmpProjectSnapshot.Name)
                    .OrderByDescending(r => r.Assembled)
                    .FirstOrDefault();
            }

            return tmpRunbookSnapshot;
        }

        protected override RunbookSnapshot Convert(ImportedDocument source, ImportContext context, string destinationId, RunbookSnapshot existing)
        {
            var value = base.Convert(source, context, destinationId, existing);
            value.ProjectId = RemapOrLogWarning(context, value.ProjectId.Value, source.SourceId, source.SourceSpaceId).ToProjectId();
            value.ChangeRunbookId(RemapOrLogWarning(context, value.RunbookId, source.SourceId, source.SourceSpaceId));
            RemapSelectedPackages(source, value);

            // Each library variable set snapshot is mapped separately; entries the mapping returns
            // as null are dropped from the list rather than failing the whole snapshot.
            var libraryVariablesSnapshots = value.LibraryVariableSetSnapshots
                .Select(x => MapLibraryVariableSetSnapshot(context, x, source))
                .ToList();

            value.LibraryVariableSetSnapshots = libraryVariablesSnapshots.Where(x => x != null)!.ToList<LibraryVariableSetSnapshot>();

            // The frozen process id is remapped in its legacy string form and then wrapped back
            // into a database id.
            var frozenRunbookProcessId = RemapOrLogWarning(context, value.FrozenRunbookProcessId.ToLegacyStringId(), source.SourceId, source.SourceSpaceId);
            value.ChangeFrozenRunbookProcessId(new RunbookProcessDatabaseId(frozenRunbookProcessId));
            value.ChangeFrozenProjectVariableSetId(RemapOrLogWarning(context, value.FrozenProjectVariableSetId, source.SourceId, source.SourceSpaceId));

            // Only project and runbook are required here; the frozen process and variable set ids
            // are not checked.
            var missingProject = value.ProjectId == null;
            var missingRunbook = value.RunbookId == null;

            if (missingProject || missingRunbook)
            {
                var missingDependenciesDescription = GetMissingDependenciesDescription(missingProject, missingRunbook);

                SystemLog.WarnFormat("  Skipping RunbookSnapshot {0} because its dependencies were not satisfied. Missing {1}", source.SourceId, missingDependenciesDescription);
                return null!;
            }

            if (existing != null)
            {
                // Assembled is restored only after the dependency check passes, keeping the
                // destination key of a re-imported snapshot unchanged.
                value.Assembled = existing.Assembled;
            }

            return value;
        }

        /// <summary>
        /// Turns the two flags into the text used in the skip warning; for example, both true gives
        /// "project and runbook".
        /// </summary>
        static string GetMissingDependenciesDescription(bool missingProject, bool missingRunbook)
        {
            if (missingProject && missingRunbook)
                return "project and runbook";

            if (missingProject)
                return "project";

            if (missingRunbook)
                return "runbook";

            return "snapshots";
        }
    }
}
