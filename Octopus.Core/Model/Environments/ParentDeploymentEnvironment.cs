using Octopus.Core.Model.Lifecycles;
using Octopus.Core.Model.Spaces;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Core.Model.Environments;

/// <summary>An environment that ephemeral environments are made under.</summary>
public class ParentDeploymentEnvironment(string id, string name, SpaceId spaceId) : DeploymentEnvironmentBase(id, name), IMayHaveSpace
{
    public SpaceId SpaceId { get; private set; } = spaceId;
    public LifecycleId? LifecycleId { get; private set; }

    /// <summary>An imported parent environment takes the lifecycle imported with it.</summary>
    public void ChangeLifecycleForBentoImport(LifecycleBase lifecycle) => LifecycleId = new LifecycleId(lifecycle.Id);

    SpaceId? IMayHaveSpace.SpaceId => SpaceId;

    public override void ChangeSpaceId(SpaceId spaceId) => SpaceId = spaceId;
}
