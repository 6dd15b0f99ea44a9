/*
 * Rewrites deployment actions that are based on a step template so they point at the template and
 * feeds in the target space. On export, the template id and version are handed to the action
 * template source. On import, that template is imported first. The imported id is then resolved to
 * either a template or a template version. The resolved id and version are written back into the
 * action's properties. Finally, the feed inside each package parameter the action sets is
 * remapped. The order matters, because package parameters are read from the resolved template.
 */
using Octopus.Core.Model;
using Octopus.Core.Model.Projects;
using Octopus.Core.Persistence.Git;
using Octopus.Variables.Special;
using Newtonsoft.Json.Linq;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.Actions.Templates;
using Octopus.Variables;

namespace Octopus.ImportExport.DocumentSources.ActionDocumentSources
{
    /// <summary>
    /// Runs for every action, so actions not based on a step template pass through both methods
    /// untouched.
    /// </summary>
    class ActionBasedOnTemplateDocumentSource : IActionDocumentSource
    {
        readonly ActionTemplateDocumentSource actionTemplateDocumentSource;
        readonly FeedDocumentSource feedDocumentSource;

        public ActionBasedOnTemplateDocumentSource(ActionTemplateDocumentSource actionTemplateDocumentSource, FeedDocumentSource feedDocumentSource)
        {
            this.actionTemplateDocumentSource = actionTemplateDocumentSource;
            this.feedDocumentSource = feedDocumentSource;
        }

        public void ProcessForExport(ExportContext context, DeploymentAction action, ImportExportBreadcrumb exportBreadcrumb)
        {
            if (action.IsBasedOnStepTemplate())
            {
                actionTemplateDocumentSource.ProcessDocumentsForExport(context, action.GetActionTemplateId(), action.GetActionTemplateVersion(), exportBreadcrumb);
            }
        }

        public void ImportActionDependencies(ImportContext context, DeploymentAction action, ImportExportBreadcrumb importBreadcrumb)
        {
            if (action.IsBasedOnStepTemplate())
            {
                // The returned mapping's TargetId may name either a template or a template
                // version, and FetchBasedOnStepTemplate decides which.
                var importedActionTemplate = actionTemplateDocumentSource.ImportDependencies(context, action.GetActionTemplateId(), action.GetActionTemplateVersion(), importBreadcrumb);

                var (targetId, version, targetActionTemplate) = FetchBasedOnStepTemplate(context, importedActionTemplate.TargetId);

                // Both properties are overwritten so the action refers to the target space; the
                // int version is stored as text, so version 3 becomes "3".
                action.Properties[SpecialVariables.Action.Template.Id] = new PropertyValue(targetId, false);
                action.Properties[SpecialVariables.Action.Template.Version] = new PropertyValue(version.ToString(), false);

                MapStepTemplatePackages(context, action, targetActionTemplate, importBreadcrumb);
            }
        }

        (string, int, IActionTemplate) FetchBasedOnStepTemplate(ImportContext context, string targetId)
        {
            // First look for an ActionTemplate by the transient Id (if the export was a "pinned" version)
            var actionTemplate = context.QueryExecutor.Load<ActionTemplate>(targetId);
            if (actionTemplate != null)
            {
                // A loaded template supplies its own Id and Version directly.
                return (actionTemplate.Id, actionTemplate.Version, actionTemplate);
            }

            // If we didn't find the ActionTemplate, we should now have an ActionTemplateVersion created by the dependency fetch
            var actionTemplateVersion = context.QueryExecutor.LoadRequired<ActionTemplateVersion>(targetId);
            // For a version record, the action must reference the latest template's Id while
            // keeping the version record's Version number.
            return (actionTemplateVersion.LatestActionTemplateId, actionTemplateVersion.Version, actionTemplateVersion);
        }

        /// <summary>
        /// Only parameters whose control type equals the package control type, compared
        /// case-insensitively, are remapped. The property value is parsed as a JSON object with a
        /// FeedId field.
        /// </summary>
        void MapStepTemplatePackages(ImportContext context, DeploymentAction action, IActionTemplate targetActionTemplate, ImportExportBreadcrumb importBreadcrumb)
        {
            foreach (var parameter in targetActionTemplate.Parameters)
            {
                if (string.Equals(parameter.GetControlType(), ControlType.Package.Value, System.StringComparison.OrdinalIgnoreCase))
                {
                    // A package parameter with no matching property on the action keeps the template
                    // default and needs no feed remapping.
                    if (!action.Properties.TryGetValue(parameter.Name, out var value))
                    {
                        continue;
                    }

                    // Example: a value whose FeedId is "Feeds-1" imports Feeds-1, replaces FeedId
                    // with that feed's target id, and is written back as unindented JSON.
                    var packageJson = JObject.Parse(value.Value);
                    var feedId = packageJson["FeedId"].Value<string>();
                    var importedFeed = feedDocumentSource.ImportDocuments(context, [feedId], importBreadcrumb);
                    packageJson["FeedId"] = importedFeed.GetMapping(feedId).TargetId;
                    action.Properties[parameter.Name] = new PropertyValue(packageJson.ToString(Newtonsoft.Json.Formatting.None), false);
                }
            }
        }
    }
}
