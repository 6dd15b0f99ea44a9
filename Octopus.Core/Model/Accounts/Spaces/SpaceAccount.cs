/*
 * An account document of a space, holding its name, slug, kind and its scoping to environments,
 * tenants and tenant tags. Setters are private, and state changes go only through the Change
 * methods. Each collection change replaces the set with a new one built from the argument, so
 * duplicates collapse and later changes to the caller's sequence are not seen.
 */
using Octopus.Core.Persistence.Slugs;
using System.Collections.Generic;
using Octopus.Core.Model.Spaces;
using Octopus.Data.Model;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Server.MessageContracts.Features.Tenants;

namespace Octopus.Core.Model.Accounts.Spaces;

/// <summary>An account (cloud credentials, SSH key, token, …) of a space, scoped to environments and tenants.</summary>
public class SpaceAccount(string id, SpaceId spaceId, string name) : IId, INamed, IMayHaveSpace, IHaveSlug
{
    public string Id { get; private set; } = id;
    public SpaceId SpaceId { get; private set; } = spaceId;
    public string Name { get; private set; } = name;
    public HashSet<DeploymentEnvironmentId> EnvironmentIds { get; private set; } = [];
    public HashSet<TenantId> TenantIds { get; private set; } = [];
    public HashSet<string> TenantTags { get; private set; } = [];
    public TenantedDeploymentMode TenantedDeploymentParticipation { get; private set; }
    /// <summary>
    /// Slug and Details can be set only when the object is created, and default to an empty slug
    /// and a "None" account type.
    /// </summary>
    public string Slug { get; init; } = string.Empty;
    public SpaceAccountDetails Details { get; init; } = new();
    public void ChangeSpaceId(SpaceId spaceId) => SpaceId = spaceId;

    /// <summary>
    /// Explicit implementation hands the non-nullable space id to code that sees the account as
    /// possibly without a space.
    /// </summary>
    SpaceId? IMayHaveSpace.SpaceId => SpaceId;

    public void ChangeEnvironmentIds(IEnumerable<DeploymentEnvironmentId> environmentIds) => EnvironmentIds = [.. environmentIds];

    public void ChangeTenantIds(IEnumerable<TenantId> tenantIds) => TenantIds = [.. tenantIds];

    /// <summary>
    /// Participation mode, tenant ids and tenant tags are replaced together in one call;
    /// environment ids are left alone.
    /// </summary>
    public void ChangeTenantedDeploymentContext(TenantedDeploymentMode participation, IEnumerable<TenantId> tenantIds, IEnumerable<string> tenantTags)
    {
        TenantedDeploymentParticipation = participation;
        TenantIds = [.. tenantIds];
        TenantTags = [.. tenantTags];
    }
}
