/*
 * Reports, as a telemetry value, how many runbooks are marked change controlled through Jira
 * Service Management project settings, either for one space or across all spaces. Both entry
 * points return 0 without reading projects when the integration is disabled; otherwise they hand a
 * space-scoped or all-partitions project store to one shared counting method. The count is of
 * runbook references, not of projects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Extensions;
using Octopus.Core.Features.Telemetry.Collectors;
using Octopus.Core.Model.Projects;
using Octopus.Core.Persistence;
using Octopus.Server.Extensibility.JiraServiceManagementIntegration.Configuration;
using Octopus.Server.Extensibility.JiraServiceManagementIntegration.Metadata;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Server.Extensibility.JiraServiceManagementIntegration.Telemetry;

public class JsmChangeControlledRunbooksCountCollector(
    IReadOnlyDocumentStore<Project, string> projectDocumentStore,
    IJiraServiceManagementIntegrationConfigurationStore jsmConfigStore) : ISpaceTelemetryCollector
{
    public string TelemetryKey => "jsm-change-controlled-runbooks";

    public async Task<KeyValuePair<string, object>> CollectForSpace(SpaceId spaceId, CancellationToken cancellationToken)
    {
        if (!jsmConfigStore.IsEnabled())
        {
            return new KeyValuePair<string, object>(TelemetryKey, 0);
        }

        var changeControlledRunbooksCount = await GetJsmChangeControlledRunbooksCount(projectDocumentStore.ForSpace(spaceId), cancellationToken);

        return new KeyValuePair<string, object>(TelemetryKey, changeControlledRunbooksCount);
    }

    public async Task<KeyValuePair<string, object>> CollectForAllSpaces(CancellationToken cancellationToken)
    {
        if (!jsmConfigStore.IsEnabled())
        {
            return new KeyValuePair<string, object>(TelemetryKey, 0);
        }

        var changeControlledRunbooksCount = await GetJsmChangeControlledRunbooksCount(projectDocumentStore.ForAllSpacePartitions(), cancellationToken);

        return new KeyValuePair<string, object>(TelemetryKey, changeControlledRunbooksCount);
    }

    private static async Task<int> GetJsmChangeControlledRunbooksCount(IReadOnlyDocumentStore<Project, string> scopedDocumentStore, CancellationToken cancellationToken)
    {
        // Filtering runs over the full cached project table with no store-side predicate, as the
        // reason string explains, because the settings live in a JSON column. SelectMany counts
        // each listed runbook, so projects listing 2 and 3 runbooks give 5.
        var serviceNowProjectsWithChangeControlledRunbooks = await scopedDocumentStore.WithFullTableCache(
                "Our custom JSON converter prevents Entity Framework from querying the JSON column (https://docs.internal.example/docs/domain-model/persistence/EntityFramework#we-use-a-custom-converter-and-comparer-for-json-columns)",
                (Func<Project, bool>?)null)
            .Query()
            .Where(p => HasChangeControlledRunbooks(p))
            .SelectMany(p => GetChangeControlledRunbooks(p))
            .CountAsync(cancellationToken);

        return serviceNowProjectsWithChangeControlledRunbooks;
    }

    private static bool HasChangeControlledRunbooks(Project project)
    {
        // Looks up the settings stored under the integration's singleton id; missing settings, or
        // values of another type, give null and so false.
        var settings = project.ExtensionSettings.FirstOrDefault(s => s.ExtensionId == JiraServiceManagementIntegrationConfigurationStore.SingletonId)
            ?.Values as JsmProjectExtensionSettings;
        // A project flagged change controlled but with no runbook ids is excluded.
        return settings is not null && settings.ChangeControlled && settings.RunbookIds.Any();
    }

    private static ReferenceCollection GetChangeControlledRunbooks(Project project)
    {
        // Falls back to an empty collection when settings are missing, so SelectMany never sees
        // null.
        return (project.ExtensionSettings.FirstOrDefault(s => s.ExtensionId == JiraServiceManagementIntegrationConfigurationStore.SingletonId)
            ?.Values as JsmProjectExtensionSettings)?.RunbookIds ?? [];
    }
}
