using Octopus.Core.Model.Spaces;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Core.Model.Environments;

/// <summary>An environment that ephemeral environments are made under.</summary>
public class ParentDeploymentEnvironment(string id, string name, SpaceId spaceId) : DeploymentEnvironmentBase(id, name), IMayHaveSpace
{
    public SpaceId SpaceId { get; private set; } = spaceId;

    SpaceId? IMayHaveSpace.SpaceId => SpaceId;
}
