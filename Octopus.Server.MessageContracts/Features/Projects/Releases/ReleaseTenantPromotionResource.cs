using System.Collections.Generic;
using Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;

namespace Octopus.Server.MessageContracts.Features.Projects.Releases;

/// <summary>A tenant of the project and the environments it can be promoted to.</summary>
public class ReleaseTenantPromotionResource
{
    public required string Id { get; init; }
    public required string Name { get; init; }
    public List<DeploymentPromotionTarget> PromoteTo { get; init; } = new();
}
