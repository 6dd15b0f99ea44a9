/*
 * A lifecycle tied to one parent environment instead of phases; the parent is set only after
 * construction, through the import method.
 */
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Core.Model.Lifecycles;

/// <summary>The lifecycle of a project's ephemeral environments.</summary>
public class EphemeralEnvironmentLifecycle(SpaceId spaceId, LifecycleId id, string name, string slug) : LifecycleBase(spaceId, id, name, slug)
{
    /// <summary>
    /// Null until ChangeParentEnvironmentIdForBentoImport runs; the null-forgiving default hides
    /// that from nullability checks.
    /// </summary>
    public DeploymentEnvironmentId ParentEnvironmentId { get; private set; } = null!;

    public void ChangeParentEnvironmentIdForBentoImport(DeploymentEnvironmentId parentEnvironmentId) => ParentEnvironmentId = parentEnvironmentId;
}
