/*
 * Carries the feed referenced by an action's container settings through export and import.
 * GetContainerFeedIds yields zero or one feed id, so actions without a container feed pass through
 * with an empty list. On import, the container's feed reference is replaced by the target feed id.
 */
using System.Linq;
using Octopus.Core.Model.Projects;
using Octopus.Server.MessageContracts.Features.Feeds;

namespace Octopus.ImportExport.DocumentSources.ActionDocumentSources
{
    class ActionContainerFeedActionDocumentSource : IActionDocumentSource
    {
        readonly FeedDocumentSource feedDocumentSource;

        public ActionContainerFeedActionDocumentSource(FeedDocumentSource feedDocumentSource)
        {
            this.feedDocumentSource = feedDocumentSource;
        }
        public void ProcessForExport(ExportContext context, DeploymentAction action, ImportExportBreadcrumb exportBreadcrumb)
        {
            feedDocumentSource.ProcessDocumentsForExport(context, GetContainerFeedIds(action));
        }

        public void ImportActionDependencies(ImportContext context, DeploymentAction action, ImportExportBreadcrumb importBreadcrumb)
        {
            var feedIdsToImport = GetContainerFeedIds(action);
            var importedFeedDocuments = feedDocumentSource.ImportDocuments(context, feedIdsToImport, importBreadcrumb);

            // The null check keeps actions without a container feed unchanged, so GetMapping is
            // only reached when an id was imported.
            if (action.Container.FeedIdOrName is not null)
                action.Container.FeedIdOrName = importedFeedDocuments.GetMapping(action.Container.FeedIdOrName.Value).TargetId.ToFeedIdOrName();
        }

        static string[] GetContainerFeedIds(DeploymentAction action)
        {
            // The one-element array with nulls filtered out gives either an empty array or exactly
            // one id.
            return new[] { action.Container.FeedIdOrName?.Value }.Where(f=> f!=null).Distinct().ToArray();
        }
    }
}
