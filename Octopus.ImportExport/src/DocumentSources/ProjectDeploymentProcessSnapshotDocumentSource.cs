using System;
using System.Linq;
using Octopus.Core.Migrator;
using Octopus.Core.Model;
using Octopus.Core.Model.Projects;
using Octopus.Diagnostics;
using Octopus.ImportExport.DocumentSources.ActionDocumentSources;
using Octopus.Server.Extensibility.HostServices.Diagnostics;
using Octopus.Server.MessageContracts.Features.Projects.Releases;
using Octopus.Shared.Util;
using Octopus.TinyTypes;

namespace Octopus.ImportExport.DocumentSources
{
    /// <summary>
    /// A deployment process snapshot is a shared resource used by any number of releases. This document
    /// source will export any project deployment process snapshot that's included (directly or indirectly) in
    /// a release included in the export. But by avoiding the content hierarchy mechanism, we also preserve
    /// the many-to-many relationship between deployment process snapshots and releases.
    /// </summary>
    internal class ProjectDeploymentProcessSnapshotDocumentSource : DocumentSourceBase<DeploymentProcess, DeploymentProcessIdentifier>
    {
        private readonly ActionDocumentSource actionDocumentSource;

        public ProjectDeploymentProcessSnapshotDocumentSource(ActionDocumentSource actionDocumentSource)
        {
            this.actionDocumentSource = actionDocumentSource;
        }

        public void ProcessDocumentsForExport(ExportContext context, Release[] releases, ITaskLog taskLog, ImportExportBreadcrumb exportBreadcrumb)
        {
            // Releases are read in blocks of 500 snapshot IDs to bound each load; releases that
            // share a snapshot repeat its ID here, and the processor drops the repeats.
            foreach (var deploymentSnapshotIdsBatch in releases.Select(r => r.ProjectDeploymentProcessSnapshotId).BatchWithBlockSize(500))
            {
                var deploymentProcessSnapshots = context.DocumentProcessor.Process(
                        () =>
                        {
                            // LoadManyRequired expects every ID to exist; a release pointing at a
                            // missing snapshot fails the export rather than being skipped.
                            return context.LoadManyRequired<DeploymentProcess, DeploymentProcessIdentifier>(deploymentSnapshotIdsBatch).Select(snapshot => new ExportDocument<DeploymentProcess, DeploymentProcessIdentifier>(snapshot)).ToArray();
                        }, _ => { })
                    .NewlyProcessed.Select(x => x.Document)
                    .ToArray();

                // Only snapshots newly processed in this run are passed on, so a snapshot shared
                // by many releases sends its actions once.
                actionDocumentSource.ProcessForExport(context, taskLog, deploymentProcessSnapshots.SelectMany(dp => dp.AllActions).ToArray(), exportBreadcrumb);
            }
        }

        public void ImportDocuments(ImportContext context, ImportDocument<Release, ReleaseId> importedRelease, Release targetRelease, ITaskLog taskLog, ImportExportBreadcrumb importBreadcrumb)
        {
            var importedDocument = context.DocumentProvider
                .GetRequired<DeploymentProcess, DeploymentProcessIdentifier>(importedRelease.Document.ProjectDeploymentProcessSnapshotId);
            var importedDocumentSnapshot = importedDocument.Document;
            importedDocumentSnapshot.ChangeSpaceId(targetRelease.SpaceId);
            importedDocumentSnapshot.OwnerId = targetRelease.ProjectId.Value;

            // Actions are imported before the snapshot is compared or inserted, so the comparison
            // and the stored copy use the already imported actions.
            actionDocumentSource.ImportDocuments(context, importedDocumentSnapshot.AllActions.ToArray(), taskLog, importBreadcrumb);

            // Read after OwnerId is set to the target project, so the query below looks at the
            // target installation's snapshots, not the source's.
            var ownerId = importedDocumentSnapshot.ProjectId.Value;

            // Check if the latest deployment process snapshot for this project matches. Because the ETLs for
            // keys and values in the database are not idempotent, we can have snapshots with the same hash (and identical
            // content, but different IDs). We should reuse it if it matches.
            var existingMatchingSnapshot = context.QueryExecutor
                .Query<DeploymentProcess>()
                .Where(dp => dp.IsFrozen && dp.OwnerId == ownerId)
                .OrderByDescending(dp => dp.Version)
                .FirstOrDefault();

            // Only the newest frozen snapshot for the project is compared; an older identical
            // snapshot is never reused, so a match requires the release's process to equal the
            // latest one stored.
            if (existingMatchingSnapshot != null && !importedDocumentSnapshot.HasChangedSinceLastSnapshot(existingMatchingSnapshot))
            {
                targetRelease.ChangeProjectDeploymentProcessSnapshotId(new DeploymentProcessDatabaseId(existingMatchingSnapshot.Id.ToLegacyStringId()));

                taskLog.Verbose($"Reusing matching deployment process snapshot {existingMatchingSnapshot.Id}");
            }
            else
            {
                // The new ID is derived from the owning project, so the stored snapshot belongs to
                // the target project.
                var newSnapshotId = IdManipulation.GenerateSnapshotId(DeploymentProcess.GetIdStringForOwner(importedDocumentSnapshot.ProjectId), importedDocumentSnapshot);
                importedDocumentSnapshot.WithId(new DeploymentProcessDatabaseId(newSnapshotId));
                Insert(importedDocumentSnapshot, context.QueryExecutor);

                // The release points at the new ID only after the insert, so it never refers to a
                // snapshot that was not stored.
                targetRelease.ChangeProjectDeploymentProcessSnapshotId(new DeploymentProcessDatabaseId(newSnapshotId));

                var stepCount = importedDocumentSnapshot.GetOrderedProcessElements().Count;

                taskLog.Info($"Created deployment process snapshot ({newSnapshotId}) with {stepCount} {"step".Plural(stepCount)} for release '{targetRelease.Version}'");
            }
        }
    }
}
