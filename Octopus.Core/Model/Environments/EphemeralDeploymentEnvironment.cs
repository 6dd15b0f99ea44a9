using Octopus.Core.Model.Spaces;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Core.Model.Environments;

/// <summary>An environment made on the fly for a change (e.g. a pull request), under a parent environment.</summary>
public class EphemeralDeploymentEnvironment(string id, string name, SpaceId spaceId) : DeploymentEnvironmentBase(id, name), IMayHaveSpace
{
    public SpaceId SpaceId { get; private set; } = spaceId;

    SpaceId? IMayHaveSpace.SpaceId => SpaceId;

    public override void ChangeSpaceId(SpaceId spaceId) => SpaceId = spaceId;
}
