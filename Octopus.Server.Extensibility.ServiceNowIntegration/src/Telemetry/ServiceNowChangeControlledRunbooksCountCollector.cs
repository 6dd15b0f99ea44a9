/*
 * Reports, as space telemetry, how many runbooks are change controlled through the ServiceNow
 * integration, either within one space or across all space partitions. Both entry points return
 * zero without reading projects when the integration is disabled. Otherwise they read projects
 * through a full table cache and keep those whose ServiceNow extension settings are change
 * controlled with at least one runbook. The reported value is the number of runbook ids summed
 * across those projects.
 */
using Octopus.Core.Extensions;
using Octopus.Core.Features.Telemetry.Collectors;
using Octopus.Core.Model.Projects;
using Octopus.Core.Persistence;
using Octopus.Server.Extensibility.ServiceNowIntegration.Configuration;
using Octopus.Server.Extensibility.ServiceNowIntegration.Metadata;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Server.Extensibility.ServiceNowIntegration.Telemetry;

public class ServiceNowChangeControlledRunbooksCountCollector : ISpaceTelemetryCollector
{
    private readonly IReadOnlyDocumentStore<Project, string> projectDocumentStore;
    private readonly IServiceNowIntegrationConfigurationStore snowConfigStore;

    public ServiceNowChangeControlledRunbooksCountCollector(IReadOnlyDocumentStore<Project, string> projectDocumentStore, IServiceNowIntegrationConfigurationStore snowConfigStore)
    {
        this.projectDocumentStore = projectDocumentStore;
        this.snowConfigStore = snowConfigStore;
    }

    public string TelemetryKey => "snow-change-controlled-runbooks";

    public async Task<KeyValuePair<string, object>> CollectForSpace(SpaceId spaceId, CancellationToken cancellationToken)
    {
        if (!snowConfigStore.IsEnabled())
        {
            return new KeyValuePair<string, object>(TelemetryKey, 0);
        }

        // Despite the variable name, this holds the number of runbook ids, not projects.
        var projectCount = await GetSnowChangeControlledRunbooksCount(projectDocumentStore.ForSpace(spaceId), cancellationToken);

        return new KeyValuePair<string, object>(TelemetryKey, projectCount);
    }

    public async Task<KeyValuePair<string, object>> CollectForAllSpaces(CancellationToken cancellationToken)
    {
        if (!snowConfigStore.IsEnabled())
        {
            return new KeyValuePair<string, object>(TelemetryKey, 0);
        }

        var projectCount = await GetSnowChangeControlledRunbooksCount(projectDocumentStore.ForAllSpacePartitions(), cancellationToken);

        return new KeyValuePair<string, object>(TelemetryKey, projectCount);
    }

    private static async Task<int> GetSnowChangeControlledRunbooksCount(IReadOnlyDocumentStore<Project, string> scopedDocumentStore, CancellationToken cancellationToken)
    {
        // As the cache reason string states, the extension settings sit in a JSON column the query
        // can't filter on. Projects are therefore read through a full table cache and filtered and
        // flattened by the helper methods below.
        return await scopedDocumentStore.WithFullTableCache("Our custom JSON converter prevents Entity Framework from querying the JSON column (https://docs.example/docs/domain-model/persistence/EntityFramework#we-use-a-custom-converter-and-comparer-for-json-columns)")
            .Query()
            .Where(p => HasChangeControlledRunbooks(p))
            .SelectMany(p => GetChangeControlledRunbooks(p))
            .CountAsync(cancellationToken);
    }

    static bool HasChangeControlledRunbooks(Project project)
    {
        // A project with no settings entry for this extension, or whose Values are of another
        // type, counts as having no change-controlled runbooks.
        if (project.ExtensionSettings.FirstOrDefault(s => s.ExtensionId == "servicenow-integration")?.Values is not ServiceNowProjectExtensionSettings settings)
        {
            return false;
        }

        // Example: ChangeControlled true with runbook ids R1 and R2 passes and adds 2 to the
        // count. ChangeControlled false adds 0 even with runbooks listed.
        return settings.ChangeControlled && settings.RunbookIds.Any();
    }

    static ReferenceCollection GetChangeControlledRunbooks(Project project)
    {
        // Only projects that passed HasChangeControlledRunbooks reach this in the count query, so
        // the empty fallback serves only the type check.
        if (project.ExtensionSettings.FirstOrDefault(s => s.ExtensionId == "servicenow-integration")?.Values is not ServiceNowProjectExtensionSettings settings)
        {
            return new ReferenceCollection();
        }

        return settings.RunbookIds;
    }
}
