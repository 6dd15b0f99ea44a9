/*
 * Export and import contract for the documents a variable declaration depends on.
 */
using Octopus.Server.Extensibility.HostServices.Diagnostics;
using Octopus.Variables;

namespace Octopus.ImportExport.DocumentSources.VariableDocumentSources
{
    interface IVariableDocumentSource
    {
        void ProcessDocumentsForExport(ExportContext context, VariableDeclaration variableDeclaration, ImportExportBreadcrumb exportBreadcrumb);
        /// <summary>
        /// Import returns the declaration that callers should use afterwards.
        /// </summary>
        VariableDeclaration ImportDocument(ImportContext context, VariableDeclaration importedVariable, ITaskLog taskLog, ImportExportBreadcrumb importBreadcrumb);
    }
}
