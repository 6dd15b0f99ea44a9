/*
 * Imports runbooks, matching them to destination runbooks by project and name. The project id must
 * remap, or the import stops with a ControlledFailureException. The runbook process and published
 * snapshot ids are remapped with a logged warning when a mapping is missing.
 */
using System;
using Octopus.Core.Model.Projects;
using Octopus.Core.Validation;
using Octopus.Diagnostics;
using Octopus.Migrator.Core.ImportProcess;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Shared;

namespace Octopus.Migrator.Core.DocumentImporters
{
    public class RunbookImporter : ConventionBasedImporter<Runbook, RunbookIdentifier>
    {
        public RunbookImporter(IDocumentValidator<Runbook> validator, ISystemLog systemLog) : base(
            systemLog: systemLog,
            validator: validator)
        {
        }

        public override KeyAndOwner GetKeyForSource(ImportedDocument source, ImportContext context)
        {
            var runbook = source.Import<Runbook>();
            // The project id is remapped to its destination value so this key compares with
            // GetKeyForDestination; for example, destination project "P" and name "Nightly" give
            // "Runbook_P_Nightly". No owner is recorded.
            var key = MakeKey(runbook.Name, context.IdentityMap.Remap(source.SourceSpaceId, runbook.ProjectId.Value));
            return new KeyAndOwner
            {
                Key = new IdentityKey(source.SourceSpaceId, key),
                OwnerId = null
            };
        }

        public override string GetKeyForDestination(Runbook destination)
        {
            return MakeKey(destination.Name, destination.ProjectId.Value);
        }

        static string MakeKey(string name, string projectId)
        {
            return $"Runbook_{projectId}_{name}";
        }

        protected override Runbook Convert(ImportedDocument source, ImportContext context,
                                           string destinationId,
                                           Runbook existing)
        {
            var spaceId = source.SourceSpaceId;
            var runbook = base.Convert(source, context, destinationId, existing);

            // The two exceptions tell apart a runbook with no project at all from one whose
            // project has no destination mapping.
            if (runbook.ProjectId == null)
            {
                throw new ControlledFailureException("Missing SOURCE ProjectId for " + source.SourceId);
            }

            runbook.ChangeProjectId(context.IdentityMap.Remap(spaceId, runbook.ProjectId) ??
                                    throw new ControlledFailureException("Missing DESTINATION ProjectId for " + source.SourceId));

            // These steps are not strictly required, updates to the project that mark the Runbook
            // as changed will remap these before any forward projection commands are sent.
            runbook.ChangeRunbookProcessId(RemapOrLogWarning(context, runbook.RunbookProcessId, source.SourceId, source.SourceSpaceId));
            runbook.ChangePublishedRunbookSnapshotId(RemapOrLogWarning(context, runbook.PublishedRunbookSnapshotId, source.SourceId, source.SourceSpaceId));

            return runbook;
        }
    }
}
