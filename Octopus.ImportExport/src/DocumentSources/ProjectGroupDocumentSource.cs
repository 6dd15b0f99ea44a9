/*
 * Moves project groups into and out of an export. On export, it loads the distinct groups used by
 * the given projects and passes them to the context's document processor. On import, it looks up
 * each incoming group by name in the target store. A match is reused as it is; otherwise the
 * imported document is added as a new group in the target space. Each import returns a mapping
 * from the exported id to the group now in use, so later steps can rewrite references to it.
 */
using System.Linq;
using System.Threading;
using Octopus.Core.Extensions;
using Octopus.Core.Model.Projects;
using Octopus.Core.Persistence;
using Octopus.ImportExport.Export;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Projects.Channels;
using Octopus.Server.MessageContracts.Features.Projects.Releases;

namespace Octopus.ImportExport.DocumentSources;

class ProjectGroupDocumentSource : DocumentSourceBase<ProjectGroup, string>
{
    readonly IDocumentStore<ProjectGroup, string> projectGroupDocumentStore;

    public ProjectGroupDocumentSource(IDocumentStore<ProjectGroup, string> projectGroupDocumentStore)
    {
        this.projectGroupDocumentStore = projectGroupDocumentStore;
    }

    public void ProcessDocumentsForExport(ExportContext context, Project[] projects)
    {
        // Distinct stops a group that several projects share from being fetched and exported more
        // than once; for example, three projects in two groups yield two ids.
        var projectGroupIds = projects.Select(p => p.ProjectGroupId).Distinct().ToArray();
        context.DocumentProcessor.Process(
            () =>
                projectGroupDocumentStore.GetManyAsync(projectGroupIds, context.QueryOptions, CancellationToken.None)
                        .AsSync()
                        .Select(x => new ExportDocument<ProjectGroup>(x))
                        .ToArray(),
            pg => { context.WithinLogContext<ProjectGroup>($"Exported '{pg.Name}'", null); });
    }

    public ImportProcessingResult<ProjectGroup, string> ImportDocuments(ImportContext context, string[] ids, ImportExportBreadcrumb<Project> importBreadcrumb)
    {
        return context.DocumentProcessor.Process<ProjectGroup, string>(
            ids,
            importedProjectGroup =>
            {
                // Matching uses exact name equality rather than id, because exported ids come from
                // elsewhere; if several groups share the name, the first one returned wins.
                var existingProjectGroup = projectGroupDocumentStore.Query(context.QueryOptions).Where(pg => pg.Name == importedProjectGroup.Document.Name).FirstOrDefault();
                if (existingProjectGroup == null)
                {
                    var newProjectGroup = importedProjectGroup.Document;
                    newProjectGroup.ChangeName(importedProjectGroup.Document.Name);
                    // The group is moved into the import's target space before it is stored, so it
                    // does not keep the space it was exported from.
                    newProjectGroup.ChangeSpaceId(context.SpaceId);

                    projectGroupDocumentStore.Add(newProjectGroup, CancellationToken.None).AsSync();
                    context.WithinLogContext<ProjectGroup>($"Created new '{newProjectGroup.Name}' ({newProjectGroup.Id})", null);
                    // The mapping pairs the id from the export with the group as stored, so later
                    // lookups by the exported id find this group.
                    return new ImportedDocumentMapping<ProjectGroup, string>(importedProjectGroup.OriginalId, newProjectGroup);
                }
                
                context.WithinLogContext<ProjectGroup>($"Matched existing '{existingProjectGroup.Name}' ({existingProjectGroup.Id})", null);
                return new ImportedDocumentMapping<ProjectGroup, string>(importedProjectGroup.OriginalId, existingProjectGroup);
            });
    }
}
