/*
 * Dependency handler bound to one action type, with export and import overloads for both
 * deployment actions and action templates. Each overload receives a task log for reporting.
 */
using Octopus.Core.Model.Projects;
using Octopus.Server.Extensibility.HostServices.Diagnostics;

namespace Octopus.ImportExport.DocumentSources.ActionDocumentSources
{
    interface ISpecificActionTypeDocumentSource
    {
        /// <summary>
        /// Names the action type this handler serves.
        /// </summary>
        string ActionType { get; }
        void ProcessForExport(ExportContext context,  ITaskLog taskLog, DeploymentAction action, ImportExportBreadcrumb exportBreadcrumb);
        void ProcessForExport(ExportContext context,  ITaskLog taskLog, IActionTemplate actionTemplate, ImportExportBreadcrumb exportBreadcrumb);
        void ImportActionDependencies(ImportContext context, ITaskLog taskLog, DeploymentAction action, ImportExportBreadcrumb importBreadcrumb);
        void ImportActionDependencies(ImportContext context, ITaskLog taskLog, IActionTemplate actionTemplate, ImportExportBreadcrumb importBreadcrumb);
    }
}
