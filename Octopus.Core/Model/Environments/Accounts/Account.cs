using System.Collections.Generic;
using Octopus.Core.Model.Spaces;
using Octopus.Data.Model;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Server.MessageContracts.Features.Tenants;

namespace Octopus.Core.Model.Environments.Accounts;

/// <summary>An account as older servers kept it, with the environments and tenants it is scoped to; exports of those servers still hold it.</summary>
public class Account(string id, SpaceId spaceId, string name) : IId, INamed, IMayHaveSpace
{
    public string Id { get; private set; } = id;
    public SpaceId SpaceId { get; private set; } = spaceId;
    public string Name { get; private set; } = name;
    public ReferenceCollection<DeploymentEnvironmentId> EnvironmentIds { get; private set; } = new();
    public ReferenceCollection<TenantId> TenantIds { get; private set; } = new();
    public ReferenceCollection TenantTags { get; private set; } = new();

    SpaceId? IMayHaveSpace.SpaceId => SpaceId;
}
