/*
 * Remaps the channel references on a deployment action during import. Export does nothing here. On
 * import, channel ids are de-duplicated, imported through ChannelDocumentSource, and the action's
 * channel collection is replaced with the remapped ids.
 */
using System.Linq;
using Octopus.Core.Model.Projects;
using Octopus.Server.Extensibility.HostServices.Diagnostics;
using Octopus.Server.MessageContracts.Features.Projects.Channels;

namespace Octopus.ImportExport.DocumentSources.ActionDocumentSources
{
    class ChannelActionDocumentSource : IActionDocumentSource
    {
        readonly ChannelDocumentSource channelDocumentSource;

        public ChannelActionDocumentSource(ChannelDocumentSource channelDocumentSource)
        {
            this.channelDocumentSource = channelDocumentSource;
        }

        /// <summary>
        /// Has no body, so channel references add nothing to an export through this source.
        /// </summary>
        public void ProcessForExport(ExportContext context, DeploymentAction actions, ImportExportBreadcrumb exportBreadcrumb)
        {
        }

        public void ImportActionDependencies(ImportContext context, DeploymentAction action, ImportExportBreadcrumb importBreadcrumb)
        {
            // Distinct keeps a channel listed twice from being imported twice, so two identical
            // entries become one id.
            var channelIds = action.Channels.Select(x => x.Value).Distinct().ToArray();

            var channelMap = channelDocumentSource.ImportDocuments(context, channelIds.Select(cid => cid.ToChannelId()).ToArray());
            // ReplaceAll swaps the whole collection for the remapped de-duplicated list, so
            // repeated entries from the original do not survive.
            action.Channels.ReplaceAll(channelMap.RemapIds(channelIds).Select(id => id.ToChannelIdOrName()));
        }
    }
}
