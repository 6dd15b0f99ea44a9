using Octopus.Core.Model.Spaces;
using Octopus.Data.Model;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Core.Model.Policies;

/// <summary>How the machines of a space are health-checked and kept up to date.</summary>
public class MachinePolicy(string id, SpaceId spaceId, string name) : IId, INamed, IMayHaveSpace
{
    public string Id { get; private set; } = id;
    public SpaceId SpaceId { get; private set; } = spaceId;
    public string Name { get; private set; } = name;

    SpaceId? IMayHaveSpace.SpaceId => SpaceId;
}
