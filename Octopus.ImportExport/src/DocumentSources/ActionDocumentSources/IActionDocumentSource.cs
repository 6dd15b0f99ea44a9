/*
 * Contract for handling a deployment action's dependencies: export collects the documents it
 * refers to, and import brings them in.
 */
using Octopus.Core.Model.Projects;

namespace Octopus.ImportExport.DocumentSources.ActionDocumentSources
{
    interface IActionDocumentSource
    {
        void ProcessForExport(ExportContext context, DeploymentAction action, ImportExportBreadcrumb exportBreadcrumb);
        void ImportActionDependencies(ImportContext context, DeploymentAction action, ImportExportBreadcrumb importBreadcrumb);
    }
}
