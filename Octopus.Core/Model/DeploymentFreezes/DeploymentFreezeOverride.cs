/*
 * Records a deployment that went ahead during deployment freezes: its space, the deployment, the
 * freezes it overrode and the reason given. Every value comes from the constructor; only Id has a
 * setter, and it is private.
 */
using Octopus.Data.Model;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.DeploymentFreeze;
using Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Core.Model.DeploymentFreezes;

/// <summary>The record of a deployment made inside deployment freezes: the freezes it overrode and why.</summary>
public class DeploymentFreezeOverride(string id, SpaceId spaceId, DeploymentId deploymentId, ReferenceCollection<DeploymentFreezeId> deploymentFreezeIds, string reason) : IId
{
    public string Id { get; private set; } = id;
    public SpaceId SpaceId { get; } = spaceId;
    public DeploymentId DeploymentId { get; } = deploymentId;
    /// <summary>
    /// The collection object passed in is stored directly, not rebuilt.
    /// </summary>
    public ReferenceCollection<DeploymentFreezeId> DeploymentFreezeIds { get; } = deploymentFreezeIds;
    public string Reason { get; } = reason;
}
