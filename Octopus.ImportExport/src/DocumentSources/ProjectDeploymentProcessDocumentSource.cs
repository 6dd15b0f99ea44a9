/*
 * Exports and imports a project's single deployment process, whose id is always derived from a
 * project id, and passes the process's actions to the action document source. Export processes the
 * derived id and, for a newly processed result, exports all its actions inside an unnamed child
 * breadcrumb that shares the parent's log block. Import reads the process stored under the
 * imported project's derived id and moves it to the target space and project. It then imports its
 * actions and saves it under the target project's derived id, inserting it if nothing exists there
 * yet and updating otherwise.
 */
using System.Linq;
using Octopus.ImportExport.DocumentSources.ActionDocumentSources;
using Octopus.Core.Model.Projects;
using Octopus.Core.Persistence.Git;
using Octopus.Core.RelationalStorage;
using Octopus.Server.Extensibility.HostServices.Diagnostics;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Shared.Util;

namespace Octopus.ImportExport.DocumentSources
{
    class ProjectDeploymentProcessDocumentSource : DocumentSourceBase<DeploymentProcess, DeploymentProcessIdentifier>
    {
        readonly ActionDocumentSource actionDocumentSource;

        public ProjectDeploymentProcessDocumentSource(ActionDocumentSources.ActionDocumentSource actionDocumentSource)
        {
            this.actionDocumentSource = actionDocumentSource;
        }

        public void ProcessDocumentsForExport(ExportContext context, Project project, ITaskLog taskLog, ImportExportBreadcrumb<Project> exportBreadcrumb)
        {
            // Exactly one id, derived from the project id, is processed, so NewlyProcessed holds
            // at most that one process.
            var results = context.DocumentProcessor.Process<DeploymentProcess, DeploymentProcessIdentifier>(new[] { DeploymentProcessDatabaseId.DeriveFromProjectId(project.Id.ToProjectId()) },
                deploymentProcess => context.WithinProjectLogContext(deploymentProcess.ProjectId, "Processing deployment process"));

            foreach (var processDocument in results.NewlyProcessed)
            {
                exportBreadcrumb.WithinChildBreadcrumb<DeploymentProcess>(
                    "",
                    breadcrumb =>
                    {
                        var deploymentProcess = processDocument.Document;
                        actionDocumentSource.ProcessForExport(context, taskLog, deploymentProcess.AllActions.ToArray(), breadcrumb);
                        taskLog.Info("Exported deployment process");
                    },
                    taskLog,
                    LoggingBlockOwnership.UsesParentBlock);
            }
        }

        public void ImportDocuments(ImportContext context, ProjectId importedProjectId, ProjectId targetProjectId, ImportExportBreadcrumb<Project> importBreadcrumb)
        {
            context.WithinProjectLogContext(importedProjectId,
                taskLog =>
                {
                    importBreadcrumb.WithinChildBreadcrumb<DeploymentProcess>(
                        "",
                        breadcrumb =>
                        {
                            // The source document is fetched by the imported project's derived id;
                            // the target project's id is used only when saving below.
                            var importedDeploymentProcess = context.DocumentProvider.GetRequired<DeploymentProcess, DeploymentProcessIdentifier>(DeploymentProcessDatabaseId.DeriveFromProjectId(importedProjectId));
                            var importedProcess = importedDeploymentProcess.Document;
                            importedProcess.ChangeSpaceId(context.SpaceId);
                            importedProcess.OwnerId = targetProjectId.Value;
                            // Both variables read the same Document property of
                            // importedDeploymentProcess, so the space and owner changes above
                            // apply to the object that is saved.
                            var deploymentProcess = importedDeploymentProcess.Document;

                            // Actions are imported before the process is inserted or updated.
                            actionDocumentSource.ImportDocuments(context, deploymentProcess.AllActions.ToArray(), taskLog, breadcrumb);

                            var targetDeploymentProcessId = DeploymentProcessDatabaseId.DeriveFromProjectId(targetProjectId);
                            // Whether the target project already has a process decides between
                            // insert and update; either way the document is re-identified with the
                            // target's derived id first.
                            var deploymentProcessExists = context.QueryExecutor.Query<DeploymentProcess>().FirstOrDefault(v => v.Id == targetDeploymentProcessId) != null;

                            // Counts the ordered process elements of the imported process; this
                            // count appears in the log message only.
                            var actionCount = importedProcess.GetOrderedProcessElements().Count;
                            if (deploymentProcessExists == false)
                            {
                                deploymentProcess.WithId(targetDeploymentProcessId);

                                Insert(deploymentProcess, context.QueryExecutor);

                                taskLog.Info($"Created deployment process with {actionCount} {"step".Plural(actionCount)}");
                            }
                            else
                            {
                                deploymentProcess.WithId(targetDeploymentProcessId);

                                Update(deploymentProcess, context.QueryExecutor);

                                taskLog.Info($"Updated deployment process with {actionCount} {"step".Plural(actionCount)}");
                            }
                        },
                        taskLog,
                        LoggingBlockOwnership.UsesParentBlock);
                });
        }
    }
}
