/*
 * Exports and imports the worker pool named by a deployment action's WorkerPoolIdOrName. On import
 * it brings in that one pool and points the action at the pool's target id.
 */
using Octopus.Core.Extensions;
using Octopus.Core.Model.Projects;
using Octopus.Server.MessageContracts.Features.WorkerPools;

namespace Octopus.ImportExport.DocumentSources.ActionDocumentSources
{
    internal class WorkerPoolActionsDocumentSource : IActionDocumentSource
    {
        readonly WorkerPoolDocumentSource workerPoolDocumentSource;

        public WorkerPoolActionsDocumentSource(WorkerPoolDocumentSource workerPoolDocumentSource)
        {
            this.workerPoolDocumentSource = workerPoolDocumentSource;
        }

        public void ProcessForExport(ExportContext context, DeploymentAction action, ImportExportBreadcrumb exportBreadcrumb)
        {
            workerPoolDocumentSource.ProcessDocumentsForExport(context, action.WorkerPoolIdOrName);
        }

        public void ImportActionDependencies(ImportContext context, DeploymentAction action, ImportExportBreadcrumb importBreadcrumb)
        {
            // An action with no worker pool needs no import and keeps its null value.
            if (action.WorkerPoolIdOrName == null)
                return;

            var workerPoolIdOrName = action.WorkerPoolIdOrName;
            var importResult = workerPoolDocumentSource.ImportDocuments(context, new[] { workerPoolIdOrName }, importBreadcrumb);
            // The mapping is keyed by the original id-or-name value, the same value passed to the
            // import.
            var mapping = importResult.GetMapping(workerPoolIdOrName.Value);
            action.WorkerPoolIdOrName = mapping.TargetId.ToWorkerPoolIdOrName();
        }
    }
}
