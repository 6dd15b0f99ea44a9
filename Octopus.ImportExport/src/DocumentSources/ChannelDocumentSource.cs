/*
 * Moves a project's channels through export and import. Export asks the document processor for
 * every channel of the project and logs each one it exports. It then walks only the newly
 * processed channels and exports their lifecycle, if any, and the tag sets behind their tenant
 * tags. Import reads the imported channels of one project and points each one at the target space,
 * project, lifecycle and tags. It then inserts the channel, or overwrites a target channel whose
 * slug or name matches, ignoring case. A second import overload only resolves channel ids whose
 * mappings already exist.
 */
using System;
using System.Linq;
using Octopus.Core;
using Octopus.Core.Model.Lifecycles;
using Octopus.Core.Model.Projects;
using Octopus.Core.RelationalStorage;
using Octopus.Server.Extensibility.HostServices.Diagnostics;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Projects.Channels;
using Octopus.Server.MessageContracts.Features.TagSets;

namespace Octopus.ImportExport.DocumentSources;

internal class ChannelDocumentSource(
    LifecycleDocumentSource lifecycleDocumentSource,
    TagSetDocumentSource tagSetDocumentSource)
    : DocumentSourceBase<Channel, string>
{
    public void ProcessDocumentsForExport(ExportContext context, Project project, ImportExportBreadcrumb exportBreadcrumb)
    {
        // The query runs inside the delegate handed to the processor. Only channels in
        // NewlyProcessed are walked below, so a channel already handled earlier in this export
        // does not export its lifecycle and tags again.
        var exportedChannels = context.DocumentProcessor.Process<Channel, string>(() => context.QueryExecutor.Query<Channel>()
            .Where(c => c.ProjectId == project.Id.ToProjectId())
            .ToArray()
            .Select(c => new OwnedExportDocument<Channel, string, Project, string>(c, project))
            .ToArray(), (channel) =>
        {
            context.WithinProjectChildLogContext<Channel>(channel.ProjectId, $"Exported '{channel.Name}'");
        });

        context.WithinProjectChildLogContext<Channel>(project.Id.ToProjectId(), taskLog =>
        {
            foreach (var exportedChannel in exportedChannels.NewlyProcessed)
            {
                exportBreadcrumb.WithinChildBreadcrumb<Channel>(exportedChannel.Document.Name, breadcrumb =>
                {
                    var channel = exportedChannel.Document;
                    // LifecycleId is optional. A channel without one adds no lifecycle to the
                    // export.
                    if (channel.LifecycleId is not null)
                    {
                        lifecycleDocumentSource.ProcessDocumentsForExport(context, [channel.LifecycleId.Value], breadcrumb);
                    }

                    // TenantTags are tag ids, so the tag sets are gathered from those ids.
                    tagSetDocumentSource.ProcessDocumentsToExportByTagIds(context, channel.TenantTags);
                }, taskLog);
            }
        });
    }

    public ImportProcessingResult<Channel, string> ImportDocuments(ImportContext context, ChannelId[] importedChannelIds)
    {
        var ids = importedChannelIds.Select(c => c.Value).ToArray();
        try
        {
            // Any channel the processor would have to import here makes the callback throw. This
            // overload therefore returns mappings only for channels that were processed before,
            // and it never imports one itself.
            return context.DocumentProcessor.Process<Channel, string>(ids, document =>
            {
                throw new IdMappingNotFoundException(document.OriginalId, typeof(Channel));
            });
        }
        catch (IdMappingNotFoundException)
        {
            context.WithinLogContext((taskLog) =>
            {
                taskLog.Error(
                    $"Error processing Channel Ids {string.Join(',', ids)}, this could be because the project hasn't processed them before another document has tried to get the references.");
            });
            // The error is logged with all requested ids, then rethrown unchanged so the caller
            // still sees the original exception.
            throw;
        }
    }

    public ImportProcessingResult<Channel, string> ImportDocuments(ImportContext context, ProjectId importedProjectId,
        ProjectId targetParentId, ImportExportBreadcrumb importBreadcrumb)
    {
        // The target project's channels are loaded once, before any import. The match in
        // ImportChannel is made against this snapshot, not against channels inserted during this
        // call.
        var existingChannels = context.QueryExecutor.Query<Channel>()
            .Where(c => c.ProjectId == targetParentId)
            .ToArray();

        // The processor gets the source channels of the imported project and calls ImportChannel
        // for each, inside its own breadcrumb.
        return context.WithinProjectChildLogContext<Channel, ImportProcessingResult<Channel, string>>(importedProjectId, taskLog => context.DocumentProcessor.Process(
            () => context.DocumentProvider.GetAll<Channel, string>().Where(x => x.Document.ProjectId == importedProjectId)
                .ToArray(), importedChannelDocument =>
            {
                return importBreadcrumb.WithinChildBreadcrumb(importedChannelDocument.Document, breadcrumb =>
                {
                    return ImportChannel(context, importedProjectId, targetParentId, importedChannelDocument, breadcrumb,
                        existingChannels);
                }, taskLog);
            }));
    }

    /// <summary>
    /// Changes the imported document in place: its space, project, lifecycle, tags and possibly its
    /// id are rewritten before it is stored.
    /// </summary>
    ImportedDocumentMapping<Channel, string> ImportChannel(
        ImportContext context,
        ProjectId importedProjectId,
        ProjectId targetParentId,
        ImportDocument<Channel, string> importedChannelDocument,
        ImportExportBreadcrumb breadcrumb,
        Channel[] existingChannels)
    {
        var originalId = importedChannelDocument.OriginalId;

        var importedChannel = importedChannelDocument.Document;
        importedChannel.ChangeSpaceId(context.SpaceId);
        importedChannel.ProjectId = targetParentId;

        // The tenant tags still hold source tag ids here, so their tag sets are imported before
        // the lifecycle.
        var tenantTags = importedChannelDocument.Document.TenantTags.ToArray();
        tagSetDocumentSource.ImportDocumentsByTagIds(context, tenantTags, breadcrumb);

        if (importedChannelDocument.Document.LifecycleId != null)
        {
            var importedLifecycleDocumentCollection = lifecycleDocumentSource.ImportDocuments(context, [importedChannelDocument.Document.LifecycleId.Value], breadcrumb);

            // The source lifecycle id is turned into its target id through the mapping. For
            // example, source Lifecycles-1 imported as Lifecycles-7 makes the channel point at
            // Lifecycles-7.
            var importedLifecycleDocumentMapping = importedLifecycleDocumentCollection.GetMapping(importedChannelDocument.Document.LifecycleId.Value);
            importedChannel.ChangeLifecycleId(importedLifecycleDocumentMapping.TargetId.ToLifecycleId());
        }

        // Check if the channel already exists before creating it
        var existingChannel = existingChannels.FirstOrDefault(c =>
            c.Slug.Equals(importedChannel.Slug, StringComparison.OrdinalIgnoreCase) ||
            c.Name.Equals(importedChannel.Name, StringComparison.OrdinalIgnoreCase));

        // The match is slug OR name, ignoring case. An imported "Release" matches an existing
        // "release" even if the slugs differ. If several channels match, the first in the array
        // wins.
        if (existingChannel == null)
        {
            ProcessImportedTenantTags(context, importedChannel, breadcrumb);

            // we want to create the channel - slug and name are fine
            Insert(importedChannel, context.QueryExecutor);
            context.WithinProjectChildLogContext<Channel>(importedProjectId, $@"Created '{importedChannel.Name}'");
        }
        else
        {
            // we want to update the channel - use the existing channel's id
            importedChannel.WithId(existingChannel.Id);

            // The id of the existing channel is already on the imported channel at this point, so
            // Update overwrites that record instead of creating a second channel.
            ProcessImportedTenantTags(context, importedChannel, breadcrumb);

            Update(importedChannel, context.QueryExecutor);
            context.WithinProjectChildLogContext<Channel>(importedProjectId,
                $@"Updated '{importedChannel.Name}' (Id: {importedChannel.Id}, Slug: {importedChannel.Slug})");
        }

        // Maps the source id to the stored channel, which holds either its new id or the reused
        // id.
        return new ImportedDocumentMapping<Channel, string>(originalId, importedChannel);
    }

    private void ProcessImportedTenantTags(ImportContext context, Channel importedChannel, ImportExportBreadcrumb importBreadcrumb)
    {
        var tenantTags = importedChannel.TenantTags.ToArray();
        var importedTagSetDocumentCollection = tagSetDocumentSource.ImportDocumentsByTagIds(context, tenantTags, importBreadcrumb);
        // RemapIds turns the source tag ids into target ids, and ReplaceAll swaps the collection's
        // contents in place.
        importedChannel.TenantTags.ReplaceAll(importedTagSetDocumentCollection.RemapIds(importedChannel.TenantTags));
    }
}
