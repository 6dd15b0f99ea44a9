/*
 * Links worker pool variables to worker pools during export and import. Export registers the pool
 * whose id is the variable value. Import brings that pool across and replaces the value with the
 * target pool's id. Blank values and variables of other types are passed over unchanged.
 */
using Octopus.Core.Model.WorkerPools;
using Octopus.Variables;
using Octopus.Variables.Special;
using Octopus.Server.Extensibility.HostServices.Diagnostics;
using Octopus.TinyTypes;

namespace Octopus.ImportExport.DocumentSources.VariableDocumentSources
{
    class WorkerPoolVariableDocumentSource : IVariableDocumentSource
    {
        readonly WorkerPoolDocumentSource workerPoolDocumentSource;

        public WorkerPoolVariableDocumentSource(WorkerPoolDocumentSource workerPoolDocumentSource)
        {
            this.workerPoolDocumentSource = workerPoolDocumentSource;
        }

        public void ProcessDocumentsForExport(ExportContext context, VariableDeclaration variableDeclaration, ImportExportBreadcrumb exportBreadcrumb)
        {
            if (string.IsNullOrWhiteSpace(variableDeclaration.Value) || variableDeclaration.Type != VariableType.WorkerPool) return;
            // The worker pool id-array export overload takes no breadcrumb, so none is passed
            // here.
            workerPoolDocumentSource.ProcessDocumentsForExport(context, new[] { variableDeclaration.Value });
        }

        public VariableDeclaration ImportDocument(ImportContext context, VariableDeclaration importedVariable, ITaskLog taskLog, ImportExportBreadcrumb importBreadcrumb)
        {
            if (string.IsNullOrWhiteSpace(importedVariable.Value) || importedVariable.Type != VariableType.WorkerPool) return importedVariable;

            // GetMapping uses the same original value that was imported, giving the matched or
            // newly created pool.
            var newWorkerPool = workerPoolDocumentSource.ImportDocuments(context, [importedVariable.Value], importBreadcrumb).GetMapping(importedVariable.Value);

            return importedVariable.WithLog(taskLog)
                .FixVariableValue(VariableType.WorkerPool, newWorkerPool)
                .VariableDeclaration;
        }
    }
}
