using Octopus.Core.Model.Spaces;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Core.Model.Environments;

/// <summary>An environment defined in a space (not made on the fly for an ephemeral target).</summary>
public class StaticDeploymentEnvironment(string id, string name, SpaceId spaceId) : DeploymentEnvironmentBase(id, name), IMayHaveSpace
{
    public SpaceId SpaceId { get; private set; } = spaceId;

    SpaceId? IMayHaveSpace.SpaceId => SpaceId;

    public override void ChangeSpaceId(SpaceId spaceId) => SpaceId = spaceId;
}
