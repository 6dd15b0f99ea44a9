/*
 * Carries the tenant tags of a deployment action through export and import via the tag set
 * document source, which works from tag ids. Import takes a snapshot of the tags, imports their
 * tag sets, then replaces the action's tag list with the remapped ids.
 */
using System.Linq;
using Octopus.Core.Extensions;
using Octopus.Core.Model.Projects;
using Octopus.ImportExport.DocumentSources.VariableDocumentSources;
using Octopus.CoreUtilities.Extensions;
using Octopus.Server.MessageContracts.Features.TagSets;

namespace Octopus.ImportExport.DocumentSources.ActionDocumentSources
{
    internal class TenantTagsActionDocumentSource : IActionDocumentSource
    {
        readonly TagSetDocumentSource tagSetDocumentSource;

        public TenantTagsActionDocumentSource(TagSetDocumentSource tagSetDocumentSource)
        {
            this.tagSetDocumentSource = tagSetDocumentSource;
        }

        public void ProcessForExport(ExportContext context, DeploymentAction action, ImportExportBreadcrumb exportBreadcrumb)
        {
            tagSetDocumentSource.ProcessDocumentsToExportByTagIds(context, action.TenantTags.ToArray());
        }

        public void ImportActionDependencies(ImportContext context, DeploymentAction action, ImportExportBreadcrumb importBreadcrumb)
        {
            // The snapshot is taken before the list is replaced, so remapping reads the original
            // ids rather than the collection being rewritten.
            var tenantTags = action.TenantTags.ToArray();
            
            var importResults = tagSetDocumentSource.ImportDocumentsByTagIds(context, tenantTags, importBreadcrumb);

            action.TenantTags.ReplaceAll(importResults.RemapIds(tenantTags));
        }
    }
}
