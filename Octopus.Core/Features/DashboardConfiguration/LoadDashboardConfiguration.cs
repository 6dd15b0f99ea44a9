/*
 * Reads one space's saved dashboard filter from the document store. It wraps the stored project,
 * environment and tenant ids in their typed id forms, and passes project group ids and tenant tags
 * through as plain strings.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Extensions;
using Octopus.Core.Persistence;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Server.MessageContracts.Features.Tenants;
using DashboardConfigurationDocument = Octopus.Core.Model.Dashboards.DashboardConfiguration;

namespace Octopus.Core.Features.DashboardConfiguration;

/// <summary>
/// Loads the dashboard filter of a space: the space's saved configuration, or, when none is saved,
/// the default that includes everything (empty lists).
/// </summary>
public class LoadDashboardConfiguration(IReadOnlyDocumentStore<DashboardConfigurationDocument, string> store)
{
    public async Task<LoadedDashboardConfiguration> LoadOrDefault(SpaceId spaceId, CancellationToken cancellationToken)
    {
        // Only the first document the query yields for the space is used. Any other document saved
        // for the same space is ignored.
        var configuration = await store.Query().Where(c => c.SpaceId == spaceId).FirstOrDefaultAsync(cancellationToken);
        // The five empty collections follow the record's parameter order: projects, project
        // groups, environments, tenants, tags.
        if (configuration == null)
            return new LoadedDashboardConfiguration([], [], [], [], []);

        // Each list is copied with ToArray, so the result holds no deferred query over the
        // document. For example, the stored ids ["Projects-1"] become one ProjectId.
        return new LoadedDashboardConfiguration(
            configuration.IncludedProjectIds.Select(p => new ProjectId(p)).ToArray(),
            configuration.IncludedProjectGroupIds.ToArray(),
            configuration.IncludedEnvironmentIds.Select(e => new DeploymentEnvironmentId(e)).ToArray(),
            configuration.IncludedTenantIds.Select(t => new TenantId(t)).ToArray(),
            configuration.TenantTags.ToArray());
    }
}
