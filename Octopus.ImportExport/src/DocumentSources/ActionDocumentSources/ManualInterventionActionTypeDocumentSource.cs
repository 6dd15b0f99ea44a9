/*
 * Finds the teams named in a manual intervention step's responsible-teams property, whether it
 * comes from a deployment action or an action template. Export passes those team ids to the team
 * document source. Import imports the same ids, gets back an id map, and writes the mapped ids
 * into the same property. Both paths read the ids through GetTeamIds, so an absent, unset or empty
 * property means no team work at all.
 */
using System.Linq;
using Octopus.Core.Model.Projects;
using Octopus.CoreUtilities.Extensions;
using Octopus.Server.Extensibility.HostServices.Diagnostics;
using Octopus.Variables;
using Octopus.Variables.Special;

namespace Octopus.ImportExport.DocumentSources.ActionDocumentSources
{
    /// <summary>
    /// Carries the teams responsible for a manual intervention step and rewrites the
    /// comma-separated ResponsibleTeamIds after import.
    /// </summary>
    class ManualInterventionActionTypeDocumentSource : ISpecificActionTypeDocumentSource
    {
        readonly TeamDocumentSource teamDocumentSource;

        public ManualInterventionActionTypeDocumentSource(TeamDocumentSource teamDocumentSource)
        {
            this.teamDocumentSource = teamDocumentSource;
        }

        public string ActionType => SpecialVariables.Action.Manual.ActionTypeName;

        public void ProcessForExport(ExportContext context, ITaskLog taskLog, DeploymentAction action, ImportExportBreadcrumb importExportBreadcrumb)
        {
            ExportAction(context, action.Properties);
        }

        public void ProcessForExport(ExportContext context, ITaskLog taskLog, IActionTemplate actionTemplate, ImportExportBreadcrumb importExportBreadcrumb)
        {
            ExportAction(context, actionTemplate.Properties);
        }

        void ExportAction(ExportContext context, PropertiesDictionary properties)
        {
            var teamIds = GetTeamIds(properties);
            // The team source is only called when at least one id was found in the property.
            if (teamIds.Any())
            {
                teamDocumentSource.ProcessDocumentsForExport(context, teamIds);
            }
        }

        public void ImportActionDependencies(ImportContext context, ITaskLog taskLog, DeploymentAction action, ImportExportBreadcrumb importBreadcrumb)
        {
            ImportAction(context, action.Properties, importBreadcrumb);
        }

        public void ImportActionDependencies(ImportContext context, ITaskLog taskLog, IActionTemplate actionTemplate, ImportExportBreadcrumb importBreadcrumb)
        {
            ImportAction(context, actionTemplate.Properties, importBreadcrumb);
        }

        void ImportAction(ImportContext context, PropertiesDictionary properties, ImportExportBreadcrumb importBreadcrumb)
        {
            var teamIds = GetTeamIds(properties);
            // An absent or empty property is left as it was rather than rewritten as an empty
            // string, unlike the email source, which writes all three of its lists.
            if (teamIds.Any())
            {
                // Each id in teamIds is later looked up in teamMap, so the rebuild relies on the
                // map covering all of them; for example, "Teams-1,Teams-2" imported as Teams-7 and
                // Teams-8 becomes "Teams-7,Teams-8".
                var teamMap = teamDocumentSource.ImportDocuments(context, teamIds, importBreadcrumb);

                // The rebuilt list comes from the same split ids, so order and count are kept;
                // duplicate ids in the property stay duplicated.
                properties[SpecialVariables.Action.Manual.ResponsibleTeamIds] = new Variables.PropertyValue(
                    string.Join(',', teamIds.Select(originalId => teamMap.GetMapping(originalId).TargetId)));
            }
        }

        static string[] GetTeamIds(PropertiesDictionary properties)
        {
            if (!properties.TryGetValue(SpecialVariables.Action.Manual.ResponsibleTeamIds, out var value) || !value.HasValue || string.IsNullOrEmpty(value.Value))
                return [];
            // Split on a bare comma, as for email teams; an empty string yields no ids.
            return value.Value.Split(",");
        }
    }
}
