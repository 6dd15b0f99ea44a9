/*
 * Same dependency contract as for deployment actions, but applied to an action template during
 * export and import.
 */
using Octopus.Core.Model.Projects;

namespace Octopus.ImportExport.DocumentSources.ActionDocumentSources
{
    interface IActionTemplateDocumentSource
    {
        void ProcessForExport(ExportContext context, IActionTemplate actionTemplate, ImportExportBreadcrumb exportBreadcrumb);
        void ImportActionTemplateDependencies(ImportContext context,  IActionTemplate actionTemplate, ImportExportBreadcrumb importBreadcrumb);
    }
}
