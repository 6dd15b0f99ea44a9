/*
 * Imports action templates and turns them into destination documents by running the base
 * conversion and then rewriting any references that point at source-space documents. Convert first
 * requires a project feed for the template's space, then applies each remapping step in turn to
 * the same ActionTemplate. Package references are filled in before their feed ids are remapped.
 * Comma-separated ids in certain properties are translated one by one, while entries holding a
 * "#{" expression are left as they are. Parameters without an id get a new GUID-based id.
 */
using System.Linq;
using Octopus.Core.Model.Feeds;
using Octopus.Server.MessageContracts.Features.Feeds;
using Octopus.Core.Model.Projects;
using Octopus.Core.Packages;
using Octopus.Core.Resources;
using Octopus.Core.Validation;
using Octopus.Diagnostics;
using Octopus.Migrator.Core.ImportProcess;
using Octopus.Variables.Special;
using ActionTemplate = Octopus.Core.Model.Projects.ActionTemplate;

namespace Octopus.Migrator.Core.DocumentImporters
{
    public class ActionTemplateImporter : ConventionBasedImporter<ActionTemplate>
    {
        public ActionTemplateImporter(IDocumentValidator<ActionTemplate> validator, ISystemLog systemLog) : base(systemLog, validator)
        {
        }

        protected override ActionTemplate Convert(ImportedDocument source, ImportContext context, string destinationId, ActionTemplate existing)
        {
            var action = base.Convert(source, context, destinationId, existing);
            var spaceId = action.SpaceId;

            // Matches a feed of type OctopusProject or with id "feeds-builtin-releases" in the
            // template's own space, or a "feeds-builtin-releases" feed with no space; the first
            // match must be an OctopusProjectFeed for the cast to succeed.
            var octopusProjectFeed = (OctopusProjectFeed)context.Transaction.Query<Feed>().FirstOrDefault(f =>
                ((f.FeedType == FeedType.OctopusProject || f.Id == "feeds-builtin-releases") && f.SpaceId == spaceId) ||
                (f.Id == "feeds-builtin-releases" && f.SpaceId == null));

            if (octopusProjectFeed == null)
                throw new System.InvalidOperationException($"Expected to find at least one feed of type {FeedType.OctopusProject}");
            
            // Runs before RemapPackageFeedIds, so whatever Packages holds after this call is what
            // that loop remaps.
            ConvertPackageReferences(octopusProjectFeed, action);
            
            ReplaceTemplateReferences(source.SourceSpaceId, action, context);
            
            EnsureTemplateParameterIdsArePopulated(action);

            RemapPackageFeedIds(source, action, context);

            // The community template id goes through RemapOptional rather than Remap.
            action.ChangeCommunityActionTemplateId(context.IdentityMap.RemapOptional(source.SourceSpaceId, action.CommunityActionTemplateId));

            action.RemapLogo(context, source.SourceSpaceId, source.SourceId);
            
            return action;
        }
        
        /// <summary>
        /// Builds a new list in the original order: parameters that already have an id are kept as
        /// they are, and each one without an id is copied with a new random GUID. Ids added this
        /// way therefore differ on every import.
        /// </summary>
        private static void EnsureTemplateParameterIdsArePopulated(ActionTemplate actionTemplate)
        {
            var parameters = new System.Collections.Generic.List<ActionTemplateParameter>();
            foreach (var parameter in actionTemplate.Parameters)
            {
                if (!string.IsNullOrEmpty(parameter.Id))
                {
                    parameters.Add(parameter);
                    continue;
                }

                var newParameter = new ActionTemplateParameter(parameter.Name)
                {
                    Id = System.Guid.NewGuid().ToString(),
                    Label = parameter.Label,
                    HelpText = parameter.HelpText,
                    DefaultValue = parameter.DefaultValue,
                    DisplaySettings = parameter.DisplaySettings,
                };
                parameters.Add(newParameter);
            }

            actionTemplate.ChangeParameters(parameters);
        }
        
        /// <summary>
        /// Only these four property keys are rewritten; any other property keeps its source value.
        /// </summary>
        static void ReplaceTemplateReferences(Octopus.Server.MessageContracts.Features.Spaces.SpaceId sourceSpaceId, ActionTemplate action, ImportContext context)
        {
            ReplaceReference(sourceSpaceId, action.Properties, SpecialVariables.Action.Package.FeedId, context);
            ReplaceReference(sourceSpaceId, action.Properties, SpecialVariables.Action.Template.Id, context);
            ReplaceReference(sourceSpaceId, action.Properties, SpecialVariables.Action.Azure.SubscriptionId, context);
            ReplaceReference(sourceSpaceId, action.Properties, SpecialVariables.Action.Manual.ResponsibleTeamIds, context);
        }
        
        static void ReplaceReference(
            Octopus.Server.MessageContracts.Features.Spaces.SpaceId spaceId,
            Octopus.Variables.PropertiesDictionary properties, string key, ImportContext context)
        {
            // A missing key leaves the dictionary untouched, so no empty property is added.
            if (!properties.TryGetValue(key, out var property))
                return;

            // A null value becomes an empty list, and empty entries are dropped, so
            // "Teams-1,,#{Team}" yields two items. Those are written back as "Teams-9,#{Team}" if
            // Teams-1 maps to Teams-9.
            var idWithPossibleOctopusVariables = (property.Value ?? string.Empty).Split(new[] {','}, System.StringSplitOptions.RemoveEmptyEntries);
            var newItems = new System.Collections.Generic.List<string>();
            foreach (var item in idWithPossibleOctopusVariables)
            {
                //the reference could be an octostache expression so just use it
                newItems.Add(item.Contains("#{")
                    ? item
                    : context.IdentityMap.RemapOrCurrent(spaceId, item));
            }

            // Replaces the property while keeping its IsSensitive flag; a null value comes back as
            // an empty string.
            properties[key] = new Octopus.Variables.PropertyValue(string.Join(",", newItems), property.IsSensitive);
        }
        
        private static void ConvertPackageReferences(OctopusProjectFeed octopusProjectFeed, ActionTemplate actionTemplate)
        {
            DeploymentActionPackageBackwardsCompatibility.PolyfillPackages(octopusProjectFeed, actionTemplate);
        }
        
        private static void RemapPackageFeedIds(ImportedDocument source, ActionTemplate actionTemplate, ImportContext context)
        {
            // Updates each reference in place; feeds given as an empty value or as a "#{"
            // expression are skipped.
            foreach (var packageReference in actionTemplate.Packages)
            {
                // Determine if FeedIdOrName is not empty and does not contain #{
                // and then update packageReference.FeedIdOrName
                if (!string.IsNullOrEmpty(packageReference.FeedIdOrName?.Value) &&
                    !packageReference.FeedIdOrName.Value.Contains("#{"))
                {
                    packageReference.FeedIdOrName = context.IdentityMap.RemapOrCurrent(source.SourceSpaceId, packageReference.FeedIdOrName);
                }
            }
        }
    }
}
