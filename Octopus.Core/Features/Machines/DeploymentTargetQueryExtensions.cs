/*
 * Narrows a queryable of deployment targets by space or by target type, and each filter returns a
 * further IQueryable, so they chain before enumeration. Targets with no target type never pass the
 * type filter, and an empty list of type ids passes none.
 */
using System.Linq;
using Octopus.Core.Model.Machines.DeploymentTargets;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Core.Features.Machines;

public static class DeploymentTargetQueryExtensions
{
    public static IQueryable<DeploymentTarget> WhereHaveSpaceId(this IQueryable<DeploymentTarget> targets, SpaceId spaceId)
        => targets.Where(t => t.SpaceId == spaceId);

    /// <summary>The targets whose endpoint makes one of the target types given.</summary>
    public static IQueryable<DeploymentTarget> WhereHasDeploymentTargetTypes(this IQueryable<DeploymentTarget> targets, params string[] deploymentTargetTypeIds)
        => targets.Where(t => t.DeploymentTargetType != null && deploymentTargetTypeIds.Contains(t.DeploymentTargetType.Id));
}
