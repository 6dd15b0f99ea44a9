/*
 * Handles email steps whose To, CC and BCC properties each hold a comma-separated list of team
 * ids. Export gathers the ids from all three lists, de-duplicates them and adds those teams to the
 * export. Import imports the same combined set once, then rewrites each of the three properties
 * from the single map, keeping the order within each list. When no list names a team, nothing is
 * exported or imported and the properties stay untouched.
 */
using System.Linq;
using Octopus.Core.Model.Projects;
using Octopus.Server.Extensibility.HostServices.Diagnostics;
using Octopus.Variables;
using Octopus.Variables.Special;

namespace Octopus.ImportExport.DocumentSources.ActionDocumentSources
{
    class EmailActionTypeDocumentSource : ISpecificActionTypeDocumentSource
    {
        readonly TeamDocumentSource teamDocumentSource;

        public EmailActionTypeDocumentSource(TeamDocumentSource teamDocumentSource)
        {
            this.teamDocumentSource = teamDocumentSource;
        }

        /// <summary>
        /// Limits this source to actions of the email type.
        /// </summary>
        public string ActionType => SpecialVariables.Action.Email.ActionTypeName;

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
            // Skips the call entirely when none of the three properties names a team.
            if (teamIds.Any())
            {
                teamDocumentSource.ProcessDocumentsForExport(context, teamIds);
            }
        }

        static string[] GetTeamIds(PropertiesDictionary properties)
        {
            // The lists are concatenated before Distinct, so a team named in more than one list
            // counts once; To "Teams-1,Teams-2" with CC "Teams-2" gives Teams-1 and Teams-2.
            return GetToTeamIds(properties).Concat(GetCcTeamIds(properties)).Concat(GetBccTeamIds(properties)).Distinct().ToArray();
        }

        static string[] GetToTeamIds(PropertiesDictionary properties) =>
            GetTeamIdsFromProperty(properties, SpecialVariables.Action.Email.ToTeamIds);

        static string[] GetCcTeamIds(PropertiesDictionary properties) =>
            GetTeamIdsFromProperty(properties, SpecialVariables.Action.Email.CCTeamIds);

        static string[] GetBccTeamIds(PropertiesDictionary properties) =>
            GetTeamIdsFromProperty(properties, SpecialVariables.Action.Email.BccTeamIds);

        static string[] GetTeamIdsFromProperty(PropertiesDictionary properties, string propertyName)
        {
            // A missing property and one with no value are treated the same as an empty list.
            if (!properties.TryGetValue(propertyName, out var value) || !value.HasValue || string.IsNullOrEmpty(value.Value))
                return [];

            // Ids are split on a bare comma with no trimming, so "Teams-1, Teams-2" yields an id
            // with a leading space; an empty string yields no ids.
            return value.Value.Split(",");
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
            if (teamIds.Any())
            {
                // Teams from all three lists are imported in one call, and the single resulting
                // map serves every property below.
                var teamMap = teamDocumentSource.ImportDocuments(context, teamIds, importBreadcrumb);

                // Each property is rebuilt from its own ids in their original order, joined with
                // commas; the old value is read before the property is overwritten, and a list
                // that had no ids is still written back, as an empty string.
                properties[SpecialVariables.Action.Email.ToTeamIds] = new Variables.PropertyValue(
                    string.Join(',', GetToTeamIds(properties).Select(originalId => teamMap.GetMapping(originalId).TargetId)));

                properties[SpecialVariables.Action.Email.CCTeamIds] = new Variables.PropertyValue(
                    string.Join(',', GetCcTeamIds(properties).Select(originalId => teamMap.GetMapping(originalId).TargetId)));

                properties[SpecialVariables.Action.Email.BccTeamIds] = new Variables.PropertyValue(
                    string.Join(',', GetBccTeamIds(properties).Select(originalId => teamMap.GetMapping(originalId).TargetId)));
            }
        }
    }
}
