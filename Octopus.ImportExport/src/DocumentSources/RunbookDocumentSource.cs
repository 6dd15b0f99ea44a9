/*
 * Exports and imports a project's runbooks together with the process, environments and tags each
 * one refers to. On export it queries the project's runbooks and passes them to the document
 * processor. Then, for each runbook reported as newly processed, it exports that runbook's
 * process, environments and tag sets. On import it loads the target project's runbooks once. Then,
 * for each imported runbook from the source project, it either maps it to an existing runbook
 * matched by slug or name, or inserts it as new after remapping environments, process ID and tags.
 * Each runbook's work runs inside its own log context and child breadcrumb.
 */
using System.Linq;
using Octopus.Core.Model.Environments;
using Octopus.Core.Model.Projects;
using Octopus.Core.Model.RunbookTags;
using Octopus.Core.Model.TagSets;
using Octopus.Core.RelationalStorage;
using Octopus.Server.Extensibility.HostServices.Diagnostics;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Projects.Runbooks;

namespace Octopus.ImportExport.DocumentSources
{
    class RunbookDocumentSource : DocumentSourceBase<Runbook, RunbookIdentifier>
    {
        /// <summary>
        /// Sources for the documents a runbook refers to; both export and import call into all
        /// three.
        /// </summary>
        readonly ProjectRunbookProcessDocumentSource projectRunbookProcessDocumentSource;
        readonly LifecycleAwareEnvironmentDocumentSource environmentDocumentSource;
        readonly TagSetDocumentSource tagSetDocumentSource;

        public RunbookDocumentSource(
            ProjectRunbookProcessDocumentSource projectRunbookProcessDocumentSource,
            LifecycleAwareEnvironmentDocumentSource environmentDocumentSource,
            TagSetDocumentSource tagSetDocumentSource)
        {
            this.projectRunbookProcessDocumentSource = projectRunbookProcessDocumentSource;
            this.environmentDocumentSource = environmentDocumentSource;
            this.tagSetDocumentSource = tagSetDocumentSource;
        }

        public void ProcessDocumentsForExport(ExportContext context, Project project, ImportExportBreadcrumb<Project> exportBreadcrumb)
        {
            // Only runbooks in NewlyProcessed are followed below, so their process, environments
            // and tags are exported from this loop alone. The heading callback labels each runbook
            // "Exported " plus its name.
            var newlyProcessedRunbooks = context.DocumentProcessor
                .Process(
                    () => context.QueryExecutor
                        .Query<Runbook>()
                        .Where(c => c.ProjectId == project.Id.ToProjectId())
                        .ToArray()
                        .Select(runbook => new OwnedExportDocument<Runbook, RunbookIdentifier, Project, string>(runbook, project))
                        .ToArray(),
                    runbook => context.EnsureProjectGrandChildHeading<Runbook>(runbook.ProjectId, runbook.Id.ToLegacyStringId(), "Exported " + runbook.Name)
                )
                .NewlyProcessed
                .Select(r => r.Document)
                .ToArray();

            foreach (var newlyProcessedRunbook in newlyProcessedRunbooks)
            {
                context.WithinProjectGrandChildLogContext<Runbook>(newlyProcessedRunbook.ProjectId, newlyProcessedRunbook.Id.ToLegacyStringId(), taskLog =>
                    {
                        exportBreadcrumb.WithinChildBreadcrumb<Runbook>(newlyProcessedRunbook.Name, breadcrumb =>
                            {
                                projectRunbookProcessDocumentSource.ProcessDocumentsForExport(context, newlyProcessedRunbook, breadcrumb);
                                // The process export gets the runbook's child breadcrumb, while
                                // the environments get the project-level breadcrumb.
                                environmentDocumentSource.ProcessDocumentsForExport(context, newlyProcessedRunbook.Environments.ToArray(), exportBreadcrumb);
                                tagSetDocumentSource.ProcessDocumentsToExportByTagIds(context, newlyProcessedRunbook.GetTagIds());
                            }, taskLog /* Use the taskLog as the source of the within project log context. */, LoggingBlockOwnership.HasOwnBlock);
                    });
            }
        }

        public ImportProcessingResult<Runbook, RunbookIdentifier> ImportDocuments(ImportContext context, ProjectId importedProjectId, ProjectId targetProjectId, ImportExportBreadcrumb importBreadcrumb)
        {
            // We're not going to match on ID so we need to load the known runbooks into memory to match them manually
            var existingRunbooks = context.QueryExecutor
                .Query<Runbook>()
                .Where(c => c.ProjectId == targetProjectId)
                .ToArray();

            // Imported documents are filtered by the source project ID, not the target one.
            // Because existingRunbooks was read before this call, runbooks inserted here are not
            // in it and cannot be matched by later runbooks in the same import.
            return context.DocumentProcessor.Process(() => context.DocumentProvider.GetAll<Runbook, RunbookIdentifier>().Where(x => x.Document.ProjectId == importedProjectId).ToArray(),
                runbook => context.WithinProjectGrandChildLogContext<Runbook, ImportedDocumentMapping<Runbook, RunbookIdentifier>>(importedProjectId, runbook.OriginalId.ToLegacyStringId(), taskLog =>
                {
                    return importBreadcrumb.WithinChildBreadcrumb(
                        runbook.Document,
                        breadcrumb => ImportRunbook(context, targetProjectId, runbook, breadcrumb, existingRunbooks),
                        taskLog /* Use the taskLog as the source of the within project log context. */,
                        LoggingBlockOwnership.HasOwnBlock);
                }));
        }

        /// <summary>
        /// Returns a mapping from the imported runbook's original ID to either a newly inserted
        /// runbook or a matched existing one. The imported document itself is edited in place.
        /// </summary>
        ImportedDocumentMapping<Runbook, RunbookIdentifier> ImportRunbook(ImportContext context, ProjectId targetProjectId, ImportDocument<Runbook, RunbookIdentifier> importedRunbook, ImportExportBreadcrumb<Runbook> importBreadcrumb, Runbook[] existingRunbooks)
        {
            // Captured before ChangeProjectId below, because the log heading, log context and
            // process import all need the source project's ID.
            var originalProjectId = importedRunbook.Document.ProjectId;
            var newRunbook = importedRunbook.Document;

            newRunbook.ChangeSpaceId(context.SpaceId);
            newRunbook.ChangeProjectId(targetProjectId);

            ImportedDocumentMapping<Runbook, RunbookIdentifier>? toBeReturned = null;

            context.EnsureProjectGrandChildHeading<Runbook>(originalProjectId, importedRunbook.OriginalId.ToLegacyStringId(), importedRunbook.Document.Name);
            context.WithinProjectGrandChildLogContext<Runbook>(originalProjectId, importedRunbook.OriginalId.ToLegacyStringId(),
                taskLog =>
                {
                    newRunbook.NullifyPublishedRunbookSnapshotIdNotYetSupported();

                    // The first runbook whose slug or name matches wins. For example, an existing
                    // runbook with slug "a" and name "Deploy" matches an imported one with slug
                    // "b" and name "Deploy".
                    var existingRunbook = existingRunbooks.FirstOrDefault(r => r.Slug == newRunbook.Slug || r.Name == newRunbook.Name);
                    if (existingRunbook == null)
                    {
                        var environments = environmentDocumentSource.ImportDocuments(context, newRunbook.Environments.ToArray(), importBreadcrumb);
                        // Each environment ID is swapped for its target ID from the import
                        // mapping, keeping the original order.
                        newRunbook.Environments.ReplaceAll(
                            newRunbook.Environments.Select(e => environments.GetMapping(e.Value).TargetId.ToDeploymentEnvironmentId()).ToArray());

                        // The process ID is cleared before Insert and set again afterwards,
                        // because it is derived from the runbook's new Id, which is read only
                        // after Insert.
                        newRunbook.NullifyRunbookProcessId();

                        Insert(newRunbook, context.QueryExecutor);

                        newRunbook.ChangeRunbookProcessId(RunbookProcess.GetIdForOwner(newRunbook.Id.ToLegacyStringId().ToRunbookId()));

                        // This runs after Insert so the process can be attached to the new
                        // runbook. The original project and runbook IDs are what locate the source
                        // process.
                        projectRunbookProcessDocumentSource.ImportDocuments(context, originalProjectId, importedRunbook.OriginalId.ToLegacyStringId(), newRunbook, importBreadcrumb);

                        var tagIds = newRunbook.GetTagIds().ToArray();
                        // With no tag IDs, no tag sets are imported and the runbook's tags are
                        // left unchanged.
                        if (tagIds.Length > 0)
                        {
                            // RemapIds turns the source tag IDs into target tag IDs, and each is
                            // then paired with the new runbook's Id.
                            var tags = tagSetDocumentSource.ImportDocumentsByTagIds(context, tagIds, importBreadcrumb).RemapIds(tagIds);

                            var runbookTags = tags.Select(tagId => new RunbookTag(newRunbook.Id, tagId)).ToArray();
                            newRunbook.ChangeTags(runbookTags);
                        }

                        // A second write is needed because the process ID and tags were set after
                        // the insert.
                        Update(newRunbook, context.QueryExecutor); // Saves the RunbookProcessId & Tags

                        taskLog.Info("Created new");

                        toBeReturned = new ImportedDocumentMapping<Runbook, RunbookIdentifier>(importedRunbook.OriginalId, newRunbook);
                    }
                    else
                    {
                        // On a match nothing from the imported document is saved; its
                        // environments, process and tags are not imported.
                        toBeReturned = new ImportedDocumentMapping<Runbook, RunbookIdentifier>(importedRunbook.OriginalId, existingRunbook);
                        taskLog.Info($"Matched existing (Id: {existingRunbook.Id}, Slug: {existingRunbook.Slug})");
                    }
                });
            // The null-forgiving operator assumes the log-context callback has already run and set
            // toBeReturned.
            return toBeReturned!;
        }
    }
}
