/*
 * Carries the space and id of a deleted deployment environment as values fixed at construction.
 */
using Octopus.Core.Infrastructure.DomainEvents;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Core.Model.Environments.Events;

/// <summary>A deployment environment was deleted.</summary>
public class DeploymentEnvironmentDeletedDomainEvent(SpaceId spaceId, DeploymentEnvironmentId deploymentEnvironmentId) : DomainEvent
{
    /// <summary>
    /// The space is kept beside the id, so a handler does not have to look up the deleted
    /// environment to learn its space.
    /// </summary>
    public SpaceId SpaceId { get; } = spaceId;
    public DeploymentEnvironmentId DeploymentEnvironmentId { get; } = deploymentEnvironmentId;
}
