using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Server.MessageContracts.Features.Teams;

namespace Octopus.Core.Model.Users;

/// <summary>A team whose members and roles are kept by the server.</summary>
public class ConfigurableTeam(SpaceId? spaceId, TeamId id, string name, string slug, string? description) : Team(spaceId, id, name, slug)
{
    public string? Description { get; private set; } = description;
}
