/*
 * Handles the feeds that the package references of an action or action template point to. On
 * export it collects the distinct literal feed ids and hands them to the feed document source. On
 * import it imports those feeds, rewrites every package reference to the target feed id, and
 * updates the primary package's feed-id property. The boolean flag separates actions (true) from
 * templates (false); for templates, deferred packages are not followed.
 */
using System.Linq;
using Octopus.Core.Extensions;
using Octopus.Core.Model.Packages;
using Octopus.Core.Model.Feeds;
using Octopus.Core.Model.Projects;
using Octopus.CoreUtilities.Extensions;
using Octopus.ImportExport.DocumentSources;
using Octopus.ImportExport.Export;
using Octopus.Server.Extensibility.HostServices.Model;
using Octopus.Server.MessageContracts.Features.Feeds;
using Octopus.Variables;
using Octopus.Variables.Special;

namespace Octopus.ImportExport.DocumentSources.ActionDocumentSources
{
    internal class PackageActionDocumentSource : IActionDocumentSource, IActionTemplateDocumentSource
    {
        readonly FeedDocumentSource feedDocumentSource;

        public PackageActionDocumentSource(FeedDocumentSource feedDocumentSource)
        {
            this.feedDocumentSource = feedDocumentSource;
        }

        public void ProcessForExport(ExportContext context, DeploymentAction actions, ImportExportBreadcrumb exportBreadcrumb)
        {
            ExportPackages(context, actions.Packages, true);
        }

        public void ProcessForExport(ExportContext context, IActionTemplate actionTemplate, ImportExportBreadcrumb exportBreadcrumb)
        {
            ExportPackages(context, actionTemplate.Packages, false);
        }

        /// <summary>
        /// Both export overloads funnel here; only the flag differs, true for actions and false for
        /// templates.
        /// </summary>
        void ExportPackages(ExportContext context, PackageReferenceCollection packages, bool followFeedifDeferred)
        {
            feedDocumentSource.ProcessDocumentsForExport(context, GetPackageFeedIds(packages, followFeedifDeferred));
        }

        public void ImportActionDependencies(ImportContext context, DeploymentAction action, ImportExportBreadcrumb importBreadcrumb)
        {
            ImportPackages(context, action.Packages, action.Properties, true, importBreadcrumb);
        }

        public void ImportActionTemplateDependencies(ImportContext context, IActionTemplate actionTemplate, ImportExportBreadcrumb importBreadcrumb)
        {
            ImportPackages(context, actionTemplate.Packages, actionTemplate.Properties, false, importBreadcrumb);
        }

        /// <summary>
        /// Import runs in two passes: first the used feeds are imported in one batch, then each
        /// package reference is rewritten from the returned mapping. The feed list and the rewrite
        /// apply the same null, FeedIsUsed and expression filters, so a reference is looked up only
        /// when its feed was part of the batch.
        /// </summary>
        void ImportPackages(ImportContext context, PackageReferenceCollection packages, PropertiesDictionary properties, bool followFeedifDeferred, ImportExportBreadcrumb importBreadcrumb)
        {
            var usedFeedIds = GetPackageFeedIds(packages, followFeedifDeferred);
            var importResults = feedDocumentSource.ImportDocuments(context, usedFeedIds, importBreadcrumb);
            foreach (var reference in packages)
            {
                RemapPackageFeedReference(reference, importResults, properties, followFeedifDeferred);
            }
        }

        static void RemapPackageFeedReference(PackageReference packageReference, ImportProcessingResult<Feed, string> feedIdMap, PropertiesDictionary properties, bool followFeedifDeferred)
        {
            // A reference with no feed is left untouched.
            if (packageReference.FeedIdOrName == null)
                return;

            // Feed values holding an Octostache expression are kept as written; they were also
            // excluded from the imported feed ids.
            if (!LooksLikeARealFeedReference(packageReference.FeedIdOrName.Value))
                return;

            // Example: a template package with selection mode Deferred and feed "Feeds-1" was not
            // imported, so it gets an id built by MakeNonExistingId from "Feeds-1". An action
            // package with the same feed is looked up in the import mapping instead.
            var remappedFeedId = FeedIsUsed(packageReference, followFeedifDeferred) ? feedIdMap.GetMapping(packageReference.FeedIdOrName.Value).TargetId.ToFeedIdOrName() : ExportDocumentIdBase.MakeNonExistingId(packageReference.FeedIdOrName.Value).ToFeedIdOrName();

            packageReference.FeedIdOrName = remappedFeedId;

            // The primary package's feed is mirrored in the action's feed-id property, so that
            // property is overwritten to keep the two in step. This happens only when the property
            // already exists, and the value is stored as non-sensitive.
            if (packageReference.IsPrimaryPackage && properties.ContainsKey(SpecialVariables.Action.Package.FeedId))
                properties[SpecialVariables.Action.Package.FeedId] = new PropertyValue(remappedFeedId.Value, false);
        }

        /// <summary>
        /// Example: feeds "Feeds-1", "Feeds-1" and "#{FeedVar}" yield just ["Feeds-1"]. Nulls are
        /// dropped, duplicates are collapsed, and expressions are removed.
        /// </summary>
        static string[] GetPackageFeedIds(PackageReferenceCollection packages, bool followFeedifDeferred)
        {
            return packages
                .Where(p => p.FeedIdOrName != null)
                .Where(reference => FeedIsUsed(reference, followFeedifDeferred))
                .Select(p => p.FeedIdOrName.Value)
                .Distinct()
                .Where(LooksLikeARealFeedReference)
                .ToArray();
        }

        /// <summary>
        /// Actions count the feed of every package; templates skip packages whose selection mode is
        /// Deferred.
        /// </summary>
        static bool FeedIsUsed(PackageReference packageReference, bool followFeedifDeferred)
        {
            if (followFeedifDeferred)
                return true;

            return packageReference.GetSelectionMode() != PackageSelectionMode.Deferred;
        }

        static bool LooksLikeARealFeedReference(string value) => !value.ContainsAnOctostacheExpression();
    }
}
