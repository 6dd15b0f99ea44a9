/*
 * Exports and imports the process attached to a runbook, together with the actions it holds.
 * Export loads the process the runbook points to and hands it to the document processor. Processes
 * newly processed in this run then have their actions passed to the action document source. Import
 * reads the exported process by an id derived from the source runbook and re-homes it under the
 * target runbook's space, owner and project. It then imports the actions and inserts the process
 * under the target's process id, failing if a process is already stored there.
 */
using System.Linq;
using Octopus.Core.Model;
using Octopus.Core.Model.Projects;
using Octopus.Core.Model.Tenants;
using Octopus.Server.Extensibility.HostServices.Diagnostics;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Projects.Runbooks;
using Octopus.Shared.Util;

namespace Octopus.ImportExport.DocumentSources
{
    class ProjectRunbookProcessDocumentSource : DocumentSourceBase<RunbookProcess, RunbookProcessIdentifier>
    {
        /// <summary>
        /// Handles the actions inside each runbook process, for both export and import.
        /// </summary>
        readonly ActionDocumentSources.ActionDocumentSource actionDocumentSource;

        public ProjectRunbookProcessDocumentSource(ActionDocumentSources.ActionDocumentSource actionDocumentSource)
        {
            this.actionDocumentSource = actionDocumentSource;
        }

        public void ProcessDocumentsForExport(ExportContext context, Runbook parent, ImportExportBreadcrumb<Runbook> exportBreadcrumb)
        {
            // Exactly one id is requested: the process named by the runbook's RunbookProcessId.
            var runbookProcessIds = new[] { new RunbookProcessDatabaseId(parent.RunbookProcessId) };
            // The second lambda logs each exported process in the runbook's log context, keyed by
            // its project and runbook.
            var documents = context.DocumentProcessor.Process<RunbookProcess, RunbookProcessIdentifier>(
                () => { return context.LoadManyRequired<RunbookProcess, RunbookProcessIdentifier>(runbookProcessIds).Select(dp => new ExportDocument<RunbookProcess, RunbookProcessIdentifier>(dp)).ToArray(); },
                r => context.WithinProjectGrandChildLogContext<Runbook>(r.ProjectId, r.RunbookId, "Exported runbook process"));
            
            // Processes outside NewlyProcessed are not passed on to action export.
            var runbookProcesses = documents.NewlyProcessed.Select(x => x.Document).ToArray();
            foreach (var runbookProcess in runbookProcesses)
            {
                context.WithinProjectGrandChildLogContext<Runbook>(runbookProcess.ProjectId, runbookProcess.RunbookId, taskLog =>
                {
                    // Actions from every newly processed process are passed in this single call.
                    actionDocumentSource.ProcessForExport(context, taskLog, runbookProcesses.SelectMany(rp => rp.AllActions).ToArray(), exportBreadcrumb);
                });
            }
        }

        public void ImportDocuments(ImportContext context, ProjectId importedProjectId, string importedRunbookId, Runbook targetParent, ImportExportBreadcrumb<Runbook> importBreadcrumb)
        {
            // The lookup key is built from the source runbook's id through GetIdForOwner, not from
            // the target runbook.
            var newProcess = context.DocumentProvider.GetRequired<RunbookProcess, RunbookProcessIdentifier>(new RunbookProcessDatabaseId(RunbookProcess.GetIdForOwner(importedRunbookId.ToRunbookId()))).Document;

            // These three assignments attach the document to the target runbook before anything is
            // imported or stored.
            newProcess.ChangeSpaceId(targetParent.SpaceId);
            newProcess.OwnerId = targetParent.Id.ToLegacyStringId();
            newProcess.ProjectId = targetParent.ProjectId;

            context.WithinProjectGrandChildLogContext<Runbook>(importedProjectId, importedRunbookId, taskLog =>
            {                
                // Actions are imported before the existence check and the insert, so an exception
                // here leaves no process written.
                actionDocumentSource.ImportDocuments(context, newProcess.AllActions.ToArray(), taskLog, importBreadcrumb);
                // The target runbook's own RunbookProcessId decides where the process goes.
                var existing = context.QueryExecutor.Query<RunbookProcess>().FirstOrDefault(v => v.Id == new RunbookProcessDatabaseId(targetParent.RunbookProcessId));
                if (existing == null)
                {
                    // The imported document takes over the target's process id before it is
                    // inserted.
                    newProcess.WithId<RunbookProcess, RunbookProcessIdentifier>(new RunbookProcessDatabaseId(targetParent.RunbookProcessId));
                    Insert(newProcess, context.QueryExecutor);
                    // The count of ordered process elements drives both the number and the
                    // singular or plural word in the log line.
                    var stepCount = newProcess.GetOrderedProcessElements().Count;
                    taskLog.Info($"Created runbook process with {stepCount} {"step".Plural(stepCount)}");
                }
                else
                {
                    // A process already stored under the target id stops the import instead of
                    // being overwritten.
                    throw new System.Exception($"The runbook process should never exist once in {nameof(ProjectRunbookProcessDocumentSource)}: '{existing.Id}' ({targetParent.Name})");
                }
            });
        }
    }
}
