using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Model.Tenants;
using Octopus.Core.Persistence;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.TagSets;

namespace Octopus.Core.Features.Tenants;

public static class TenantQueryExtensions
{
    /// <summary>The tenants named by id, and those carrying one of the tags given.</summary>
    public static IQueryable<Tenant> FilterByTenantIdsOrTags(this IQueryable<Tenant> tenants, string[] tenantIds, TagCanonicalId[] tenantTags)
        => tenants.Where(t => tenantIds.Contains(t.Id) || t.TenantTags.Any(tag => tenantTags.Contains(tag.CanonicalId)));

    /// <summary>The tenants connected to the project (the whole table is read: the connections are held in each tenant).</summary>
    public static Task<List<Tenant>> GetAllForProjectFromFullTableCacheAsync(this IReadOnlyDocumentStore<Tenant, string> store, ProjectId projectId, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        return Task.FromResult(store.WithFullTableCache("The project's tenants are found by the connections each tenant holds").Query().AsEnumerable().Where(t => t.IsConnected(projectId)).ToList());
    }
}
