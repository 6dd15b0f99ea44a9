/*
 * Exports and imports a project's releases together with their dependent snapshots. Export queries
 * every release of the project and tries each one against a cloned document processor. Only
 * releases whose whole subtree (deployment process, project and library variable set snapshots,
 * packages) processes without an unsupported or missing reference are merged back. Deployments are
 * then exported for just those surviving releases. Import walks the exported releases of the
 * imported project in parsed-version order and retargets each one to the target space, project and
 * mapped channel. It then imports the release's snapshots, restores work item ids, inserts the
 * release and finally imports its deployments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Octopus.Core.Model;
using Octopus.Core.Model.Exceptions;
using Octopus.Core.Model.Projects;
using Octopus.Core.Model.Variables;
using Octopus.ImportExport.Export;
using Octopus.Server.Extensibility.HostServices.Diagnostics;
using Octopus.Server.MessageContracts.Features;
using Octopus.Server.MessageContracts.Features.Deployments;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Projects.Channels;
using Octopus.Server.MessageContracts.Features.Projects.Releases;
using Octopus.Server.MessageContracts.Features.Variables;
using Octopus.Versioning.Octopus;

namespace Octopus.ImportExport.DocumentSources;

class ProjectReleaseDocumentSource : DocumentSourceBase<Release, ReleaseId>
{
    private readonly ProjectDeploymentProcessSnapshotDocumentSource projectDeploymentProcessSnapshotDocumentSource;
    private readonly ProjectVariableSetsSnapshotDocumentSource projectVariableSetsSnapshotDocumentSource;
    private readonly ChannelDocumentSource channelDocumentSource;
    private readonly LibraryVariableSetsSnapshotDocumentSource libraryVariableSetsSnapshotDocumentSource;
    private readonly ProjectReleasePackageDocumentSource projectReleasePackageDocumentSource;
    private readonly DeploymentDocumentSource deploymentDocumentSource;

    /// <summary>
    /// One parser instance is reused to order imported releases by parsed version rather than as
    /// plain strings, so that, for example, 1.10.0 follows 1.9.0.
    /// </summary>
    private readonly OctopusVersionParser versionParser = new();

    public ProjectReleaseDocumentSource(ProjectDeploymentProcessSnapshotDocumentSource projectDeploymentProcessSnapshotDocumentSource,
        ProjectVariableSetsSnapshotDocumentSource projectVariableSetsSnapshotDocumentSource,
        ChannelDocumentSource channelDocumentSource,
        LibraryVariableSetsSnapshotDocumentSource libraryVariableSetsSnapshotDocumentSource,
        ProjectReleasePackageDocumentSource projectReleasePackageDocumentSource,
        DeploymentDocumentSource deploymentDocumentSource)
    {
        this.projectDeploymentProcessSnapshotDocumentSource = projectDeploymentProcessSnapshotDocumentSource;
        this.projectVariableSetsSnapshotDocumentSource = projectVariableSetsSnapshotDocumentSource;
        this.channelDocumentSource = channelDocumentSource;
        this.libraryVariableSetsSnapshotDocumentSource = libraryVariableSetsSnapshotDocumentSource;
        this.projectReleasePackageDocumentSource = projectReleasePackageDocumentSource;
        this.deploymentDocumentSource = deploymentDocumentSource;
    }

    public void ProcessEntityDocumentsForExport(ExportContext context, Project project, ImportExportBreadcrumb<Project> exportBreadcrumb)
    {
        var allReleasesForProject = context.QueryExecutor.Query<Release>().Where(r => r.ProjectId == project.Id.ToProjectId()).ToArray();
        var exportedReleases = new List<Release>();
        foreach (var release in allReleasesForProject)
        {
            // ExportIfValid returns false for releases skipped with a warning, and only true
            // results are collected. This keeps deployments from being exported for releases that
            // are absent from the export.
            if (ExportIfValid(context, release, project, exportBreadcrumb))
            {
                exportedReleases.Add(release);
            }
        }

        // Deployments are handled after the loop, so they see only the final list of releases that
        // were kept.
        deploymentDocumentSource.ProcessDocumentsForExport(context, project.Id.ToProjectId(), exportedReleases.ToArray(), project.LifecycleId);
    }

    /// <summary>
    /// Returns true when the release and its children were merged into the real processor. Returns
    /// false when the release was dropped with a warning. Any other BreadcrumbedException is
    /// rethrown, and other exception types are not caught here.
    /// </summary>
    bool ExportIfValid(ExportContext context, Release release, Project project, ImportExportBreadcrumb<Project> exportBreadcrumb)
    {
        //In order to process release without causing any changes to the external context we clone into a temp context
        var tempContext = context.WithClonedDocumentProcessor();
        
        return context.WithinProjectChildLogContext<Release, bool>(project.Id.ToProjectId(), taskLog =>
                {
                    try
                    {
                        ExportRelease(tempContext, release, project, taskLog, exportBreadcrumb);
                        // The merge runs only after ExportRelease has finished, so documents from
                        // a release that fails partway stay in the discarded temporary processor.
                        context.DocumentProcessor.Merge(tempContext.DocumentProcessor);
                        return true;
                    }
                    catch (BreadcrumbedException e)
                    {
                        // Only these two inner causes are downgraded to warnings; any other cause
                        // is rethrown and propagates out of the project's release export.
                        if (e.InnerException is UnsupportedExportScenarioException)
                        {
                            taskLog.Warn($"Release '{release.Version}' from project '{project.Name}' will be excluded from the export because it contains unsupported references.");
                        }
                        else if (e.InnerException is EntityNotFoundException)
                        {
                            taskLog.Warn($"Release '{release.Version}' from project '{project.Name}' will be excluded from the export because it contains invalid references");
                        }
                        else
                        {
                            throw;
                        }
                    }

                    return false;
                }
            );
    }

    void ExportRelease(ExportContext context, Release release, Project project, ITaskLog taskLog, ImportExportBreadcrumb<Project> exportBreadcrumb)
    {
        // Process receives one owned document pairing the release with its project. The resulting
        // array holds the release only if this call newly processed it.
        var exportedRelease = context.DocumentProcessor.Process<Release, ReleaseId>(
            () => new OwnedExportDocument<Release, ReleaseId, Project, string>[]
            {
                new(release, project)
            },
            r => taskLog.Info($"Processing '{r.Version}'")).NewlyProcessed
                                .Select(x => x.Document)
                                .ToArray();

        // The child sources run inside a breadcrumb named after the release version, with its own
        // logging block, so their output and errors are tied to this release.
        exportBreadcrumb.WithinChildBreadcrumb<Release>(release.Version, breadcrumb =>
            {
                projectDeploymentProcessSnapshotDocumentSource.ProcessDocumentsForExport(context, exportedRelease, taskLog, breadcrumb);
                // The project variable set snapshot source takes a single release, hence Single on
                // the array produced above.
                projectVariableSetsSnapshotDocumentSource.ProcessEntityDocumentsForExport(context, exportedRelease.Single(), taskLog, breadcrumb);
                libraryVariableSetsSnapshotDocumentSource.ProcessEntityDocumentsForExport(context, exportedRelease, breadcrumb);
                projectReleasePackageDocumentSource.ProcessEntityDocumentsForExport(context, exportedRelease, taskLog);
            }, taskLog, LoggingBlockOwnership.HasOwnBlock, true);
        
        taskLog.Info($"Exported '{release.Version}'");
    }

    public void ImportDocuments(ImportContext context,
        ProjectId importedProjectId,
        ProjectId targetProjectId,
        ImportExportBreadcrumb<Project> importBreadcrumb)
    {
        context.WithinProjectChildLogContext<Release>(importedProjectId, taskLog =>
        {
            // Only releases belonging to the imported project are taken from the package. They are
            // sorted by parsed version, so lower versions are imported first.
            var releaseDocuments = context.DocumentProvider.GetAll<Release, ReleaseId>()
                                          .Where(r => r.Document.ProjectId == importedProjectId)
                                          .OrderBy(r => versionParser.Parse(r.Document.Version));

            // Loaded once before the loop, so the duplicate check compares only against releases
            // that were already in the target project, not ones inserted by this loop.
            var existingReleases = context.QueryExecutor.Query<Release>().Where(c => c.ProjectId == targetProjectId).ToArray();

            foreach (var importedRelease in releaseDocuments)
            {
                var importedReleaseDocument = importedRelease.Document;
                importBreadcrumb.WithinChildBreadcrumb<Release>(importedReleaseDocument, breadcrumb =>
                        {
                            importedReleaseDocument.ChangeSpaceId(context.SpaceId);
                            importedReleaseDocument.ChangeProjectId(targetProjectId);

                            var existingRelease = existingReleases.FirstOrDefault(c =>
                                c.Version.Equals(importedReleaseDocument.Version, StringComparison.OrdinalIgnoreCase));

                            // Import expects the target project to hold no release with the same
                            // version, compared ignoring case; a match stops the import with an
                            // exception.
                            if (existingRelease != null) throw new Exception($"The release shouldn't exist for a new project at this point: {targetProjectId.Value}");

                            // The channel is imported or matched first. Its mapping is looked up
                            // by the release's original ChannelId, so this must happen before
                            // ChangeChannelId rewrites that id to the target channel.
                            var channelImportProcessingResult = channelDocumentSource.ImportDocuments(context, new[] { importedReleaseDocument.ChannelId });
                            importedReleaseDocument.ChangeChannelId(channelImportProcessingResult
                                                                    .GetMapping(importedReleaseDocument.ChannelId.Value).TargetId.ToChannelId());

                            // The snapshot imports receive both the package entry and the release
                            // document being changed. They run before Insert, so any changes they
                            // make to the document are stored with it.
                            projectDeploymentProcessSnapshotDocumentSource.ImportDocuments(context, importedRelease, importedReleaseDocument, taskLog, breadcrumb);
                            projectVariableSetsSnapshotDocumentSource.ImportDocuments(context, importedRelease, importedReleaseDocument,
                                importedProjectId, targetProjectId, taskLog, breadcrumb);

                            libraryVariableSetsSnapshotDocumentSource.ImportDocuments(context, importedRelease, importedReleaseDocument, breadcrumb);

                            // Work item ids are rewritten in place before Insert, so the stored
                            // release carries the unobscured values.
                            FixObscuredWorkItemIds(importedReleaseDocument);
                            Insert(importedReleaseDocument, context.QueryExecutor);
                            taskLog.Info($"Created new '{importedReleaseDocument.Version}'");

                            // Deployments are imported after Insert, once the release exists in
                            // the target project.
                            deploymentDocumentSource.ImportDocuments(context, importedRelease, importedReleaseDocument, taskLog, breadcrumb);
                        },
                        taskLog, LoggingBlockOwnership.HasOwnBlock, false);
            }
        });
    }

    /// <summary>
    /// Mutates the given release's work items in place; a release with no build information or no
    /// work items is left as it is.
    /// </summary>
    static void FixObscuredWorkItemIds(Release importedReleaseDocument)
    {
        foreach (var buildInformation in importedReleaseDocument.BuildInformation)
        {
            foreach (var workItem in buildInformation.WorkItems)
            {
                workItem.Id = ExportDocumentIdBase.UnobscureId(workItem.Id);
            }
        }
    }
}
