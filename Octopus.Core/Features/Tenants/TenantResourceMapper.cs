/*
 * Maps a stored tenant to the resource returned to callers.
 */
using System.Linq;
using Octopus.Core.Model.Tenants;
using Octopus.Server.MessageContracts.Features.Tenants;

namespace Octopus.Core.Features.Tenants;

static class TenantResourceMapper
{
    /// <summary>
    /// Each project's environment list is copied into a new list, so the resource shares no list
    /// with the tenant.
    /// </summary>
    public static TenantResource ToResource(this Tenant tenant) => new()
    {
        Id = tenant.Id,
        Name = tenant.Name,
        ProjectEnvironments = tenant.ProjectEnvironments.ToDictionary(p => p.Key, p => p.Value.ToList()),
        IsDisabled = tenant.IsDisabled
    };
}
