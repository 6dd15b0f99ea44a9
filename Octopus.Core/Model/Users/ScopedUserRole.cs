using Octopus.Core.Model.Spaces;
using Octopus.Data.Model;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Server.MessageContracts.Features.Teams;

namespace Octopus.Core.Model.Users;

/// <summary>A user role given to a team within a space (or the system).</summary>
public class ScopedUserRole(string id, SpaceId? spaceId, string userRoleId, TeamId teamId) : IId, IMayHaveSpace
{
    public const string OctopusAdministratorsSystem = "scopeduserroles-administrators-system";
    public const string OctopusAdministratorsDefault = "scopeduserroles-administrators-default";
    public const string OctopusManagersSystem = "scopeduserroles-managers-system";
    public const string OctopusManagersDefault = "scopeduserroles-managers-default";
    public const string OctopusSpaceManagersDefault = "scopeduserroles-spacemanagers-default";

    public string Id { get; private set; } = id;
    public SpaceId? SpaceId { get; private set; } = spaceId;
    public string UserRoleId { get; private set; } = userRoleId;
    public string TeamId { get; private set; } = teamId.Value;
}
