/*
 * Handles the Deploy Release step, whose properties name a child project to deploy. On export it
 * checks that the child project exists and adds the whole project to the export. On import it
 * imports that project, then rewrites the project id property and any package reference whose
 * PackageId equals the old project id. A project id holding an Octostache expression cannot be
 * resolved, so both paths log a message and leave it as written. The project source sits behind
 * Lazy and is only created once a concrete id must be processed.
 */
using System;
using System.Linq;
using Octopus.Core.Model.Packages;
using Octopus.Core.Model.Projects;
using Octopus.CoreUtilities.Extensions;
using Octopus.Diagnostics;
using Octopus.Server.Extensibility.HostServices.Diagnostics;
using Octopus.Server.Extensibility.HostServices.Model;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Variables.Special;

namespace Octopus.ImportExport.DocumentSources.ActionDocumentSources;

class DeployReleaseStepActionDocumentSource : ISpecificActionTypeDocumentSource
{
    /// <summary>
    /// Lazy defers creating the project source until Value is first read.
    /// </summary>
    readonly Lazy<ProjectDocumentSource> projectDocumentSource;

    public DeployReleaseStepActionDocumentSource(Lazy<ProjectDocumentSource> projectDocumentSource)
    {
        this.projectDocumentSource = projectDocumentSource;
    }

    /// <summary>
    /// Limits this source to actions of the deploy-release type.
    /// </summary>
    public string ActionType => SpecialVariables.Action.DeployRelease.ActionTypeName;

    public void ProcessForExport(ExportContext context, ITaskLog taskLog,
        DeploymentAction action,
        ImportExportBreadcrumb exportBreadcrumb)
    {
        ExportAction(context, taskLog, action.Name, action.Properties, exportBreadcrumb);
    }

    public void ProcessForExport(ExportContext context, ITaskLog taskLog,
        IActionTemplate actionTemplate, ImportExportBreadcrumb exportBreadcrumb)
    {
        ExportAction(context, taskLog, actionTemplate.Name, actionTemplate.Properties,
            exportBreadcrumb);
    }

    void ExportAction(ExportContext context, ITaskLog taskLog, string actionName,
        Variables.PropertiesDictionary properties, ImportExportBreadcrumb importExportBreadcrumb)
    {
        // Read with the indexer rather than TryGetValue, so the property must be present on any
        // action handled here.
        var childProjectId = properties[SpecialVariables.Action.DeployRelease.ProjectId].Value;


        if (childProjectId.ContainsAnOctostacheExpression())
        {
            taskLog.Info(
                $"'{actionName}' contains a binding for the project to deploy. The value cannot be evaluated at this time so no child projects can be automatically included in the export, they must be included manually.");
            return;
        }

        // LoadRequired serves as an existence check; a missing project is reported as
        // ProjectNotFoundException naming the id, so the export fails with a message about this
        // step's reference.
        try
        {
            context.LoadRequired<Project>(childProjectId);
        }
        catch (Core.Model.Exceptions.EntityNotFoundException)
        {
            throw new ProjectNotFoundException(childProjectId);
        }


        // Exports the whole child project, not just its id; no breadcrumb is passed on for it.
        projectDocumentSource.Value.ProcessDocumentsForExport(context, new[] { childProjectId });
    }

    public void ImportActionDependencies(ImportContext context, ITaskLog taskLog, DeploymentAction action,
        ImportExportBreadcrumb importBreadcrumb)
    {
        ImportAction(context, action.Name, action.Properties, action.Packages, taskLog);
    }

    public void ImportActionDependencies(ImportContext context, ITaskLog taskLog, IActionTemplate actionTemplate,
        ImportExportBreadcrumb importBreadcrumb)
    {
        ImportAction(context, actionTemplate.Name, actionTemplate.Properties, actionTemplate.Packages, taskLog);
    }

    void ImportAction(ImportContext context, string actionName, Variables.PropertiesDictionary properties,
        PackageReferenceCollection packages, ITaskLog taskLog)
    {
        // Read with the indexer, so the property must be present, as on export.
        var projectId = properties[SpecialVariables.Action.DeployRelease.ProjectId].Value;

        //skip if there's an octostache expression - we've imported it directly under the assumption the expression will still be valid
        if (projectId.ContainsAnOctostacheExpression())
        {
            taskLog.Info(
                $"'{actionName}' contains a binding for the project to deploy, which has been imported directly under the assumption the binding will still be valid in the target instance");
            return;
        }

        // The string id is converted to a ProjectId for the import, and the returned map supplies
        // the id in the target.
        var projectIdMap = projectDocumentSource.Value.ImportDocument(context, projectId.ToProjectId());
        // Only package references whose PackageId equals the old project id are matched; the query
        // is lazy and runs in the loop below, which edits each matched reference in place.
        var packageReferences = packages.Where(p => p.PackageId == projectId);
        foreach (var packageReference in packageReferences)
        {
            packageReference.PackageId = projectIdMap.TargetId;
        }

        // Replaces the property so the step deploys the imported project instead of the original.
        properties[SpecialVariables.Action.DeployRelease.ProjectId] = new Variables.PropertyValue(projectIdMap.TargetId);
    }

    /// <summary>
    /// Raised on export when the referenced child project cannot be loaded.
    /// </summary>
    class ProjectNotFoundException : Exception
    {
        public ProjectNotFoundException(string childProjectId) : base(
            $"Deploy Release Step references project {childProjectId} that could not be located.")
        {
        }
    }
}
