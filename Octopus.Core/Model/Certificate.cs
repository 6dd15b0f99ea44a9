/*
 * A certificate document in a space, holding its thumbprint and the environments, tenants and
 * tenant tags it is scoped to. Setters are private, and only the space can be changed after
 * construction, through ChangeSpaceId.
 */
using System.Collections.Generic;
using Octopus.Core.Model.Spaces;
using Octopus.Data.Model;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Server.MessageContracts.Features.Tenants;

namespace Octopus.Core.Model;

/// <summary>A certificate kept in a space's library, with the environments and tenants it is scoped to.</summary>
public class Certificate(string id, SpaceId spaceId, string name) : IId, INamed, IMayHaveSpace
{
    public string Id { get; private set; } = id;
    public SpaceId SpaceId { get; private set; } = spaceId;
    public string Name { get; private set; } = name;
    /// <summary>
    /// Starts null; nothing in this class sets it.
    /// </summary>
    public string? Thumbprint { get; private set; }
    public ReferenceCollection<DeploymentEnvironmentId> EnvironmentIds { get; private set; } = new();
    public ReferenceCollection<TenantId> TenantIds { get; private set; } = new();
    public ReferenceCollection TenantTags { get; private set; } = new();

    /// <summary>
    /// Explicit implementation returns the non-nullable space id through the interface's nullable
    /// property.
    /// </summary>
    SpaceId? IMayHaveSpace.SpaceId => SpaceId;

    public void ChangeSpaceId(SpaceId spaceId) => SpaceId = spaceId;
}
