/*
 * Copies a release's frozen project variable snapshot between spaces during export and import. On
 * export, the snapshot the release names is loaded through the document processor. Each newly
 * processed snapshot then has the entities its variables reference exported as well. On import,
 * the exported snapshot is moved to the target release's space and project, its variables are
 * remapped, and it is compared with that project's newest frozen snapshot. A matching snapshot is
 * reused by id. Otherwise a new snapshot id is generated, the snapshot is inserted, and the target
 * release is pointed at it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Octopus.ImportExport.DocumentSources.VariableDocumentSources;
using Octopus.ImportExport.Extensions;
using Octopus.Core.Migrator;
using Octopus.Core.Model;
using Octopus.Core.Model.Projects;
using Octopus.Core.Model.Variables;
using Octopus.Server.Extensibility.HostServices.Diagnostics;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Shared.Util;
using ReleaseId = Octopus.Server.MessageContracts.Features.Projects.Releases.ReleaseId;

namespace Octopus.ImportExport.DocumentSources
{
    class ProjectVariableSetsSnapshotDocumentSource : VariableSetsDocumentSource<ProjectVariables>
    {
        public ProjectVariableSetsSnapshotDocumentSource(LifecycleAwareEnvironmentDocumentSource environmentDocumentSource, ChannelDocumentSource channelDocumentSource, TenantDocumentSource tenantDocumentSource, TagSetDocumentSource tagSetDocumentSource, RunbookDocumentSource runbookDocumentSource, IEnumerable<IVariableDocumentSource> variableTypeDocumentSources, Lazy<ProjectDocumentSource> projectDocumentSource)
            : base(environmentDocumentSource, channelDocumentSource, tenantDocumentSource, tagSetDocumentSource, variableTypeDocumentSources, runbookDocumentSource, projectDocumentSource)
        {
        }

        public void ProcessEntityDocumentsForExport(ExportContext context, Release release, ITaskLog taskLog, ImportExportBreadcrumb exportBreadcrumb)
        {
            // The child breadcrumb keeps the log context scoped to ProjectVariables while the
            // snapshot and the entities it references are walked.
            exportBreadcrumb.WithinChildBreadcrumb<ProjectVariables>(string.Empty, b =>
            {
                var documents = context.DocumentProcessor.Process<ProjectVariables, VariableSetIdentifier>(new[] {new VariableSetDatabaseId(release.ProjectVariableSetSnapshotId)}, _ => { });

                // Only documents processed for the first time are walked, so a snapshot that was
                // already processed is not walked again.
                foreach (var result in documents.NewlyProcessed)
                {
                    ProcessEntityDocumentsFromVariablesForExport(context, result.Document, exportBreadcrumb);
                }
            }, taskLog);
        }

        public void ImportDocuments(
            ImportContext context,
            ImportDocument<Release, ReleaseId> importedParent,
            Release targetRelease,
            ProjectId importedProjectId,
            ProjectId targetParentId,
            ITaskLog taskLog,
            ImportExportBreadcrumb importBreadcrumb)
        {
            // GetRequired expects the snapshot named by the imported release to be among the
            // exported documents.
            var importedVariableSetResult = context.DocumentProvider.GetRequired<ProjectVariables, VariableSetIdentifier>(new VariableSetDatabaseId(importedParent.Document.ProjectVariableSetSnapshotId));
            var importedVariableSetSnapshot = importedVariableSetResult.Document;

            // Space and owner are rewritten first because both the lookup below and the id
            // generation read OwnerId. Variables are remapped to target ids before the change
            // comparison, so the comparison sees target values rather than source ones.
            importedVariableSetSnapshot.ChangeSpaceId(targetRelease.SpaceId);
            importedVariableSetSnapshot.ChangeOwnerId(targetRelease.ProjectId.Value);
            importedVariableSetSnapshot.ReplaceAllVariables(MapImportedVariablesForProjectVariables(context, importedVariableSetSnapshot.Variables, importedProjectId, targetParentId, taskLog, importBreadcrumb));

            // if equal to latest project attached variable snapshot, consider that same version as the release and do NOT create a new one
            var existingSnapshot = context.QueryExecutor
                .Query<ProjectVariables>()
                .Where(pv => pv.IsFrozen && pv.OwnerType == VariableSetOwnerType.Project && pv.OwnerId == importedVariableSetSnapshot.OwnerId)
                .OrderByDescending(pv => pv.Version)
                .FirstOrDefault();

            // we still can return false even if there are no snapshots since the hightest version could be
            // non 0, for example 15 (depending on the history of the project in octopus)
            if (existingSnapshot != null && !importedVariableSetSnapshot.HasChangedSinceLastSnapshot(existingSnapshot))
            {
                // The reused snapshot's id is stored on the release in its legacy string form, and
                // nothing is inserted.
                targetRelease.ProjectVariableSetSnapshotId = existingSnapshot.Id.ToLegacyStringId();
                taskLog.Verbose($"Reusing matching project variable snapshot {existingSnapshot.Id}");
            }
            else
            {
                // The new id is built from the owner's variable set id string and the remapped
                // snapshot. The same string is set on the document and then stored on the release.
                var id = IdManipulation.GenerateSnapshotId(VariableSet.GetIdStringForOwner(importedVariableSetSnapshot.OwnerId), importedVariableSetSnapshot);
                importedVariableSetSnapshot.WithId(new VariableSetDatabaseId(id));

                Insert(importedVariableSetSnapshot, context.QueryExecutor);
                targetRelease.ProjectVariableSetSnapshotId = id;
                taskLog.Info($"Created project variable set snapshot ({id}) with {importedVariableSetSnapshot.Variables.Count} {"variable".Plural(importedVariableSetSnapshot.Variables.Count)} for release '{targetRelease.Version}'");
            }
        }
    }
}
