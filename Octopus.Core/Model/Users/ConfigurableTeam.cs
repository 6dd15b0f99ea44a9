/*
 * Keeps a team's member user ids and external security groups as lists; the Change methods replace
 * each list with a copy of the input, and AddTeamMember extends the member list.
 */
using System.Collections.Generic;
using Octopus.Core.Resources;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Server.MessageContracts.Features.Teams;
using Octopus.Server.MessageContracts.Features.Users;

namespace Octopus.Core.Model.Users;

/// <summary>A team whose members and roles are kept by the server.</summary>
public class ConfigurableTeam : Team
{
    /// <summary>
    /// Description goes to the base's protected setter, and members and groups start empty.
    /// </summary>
    public ConfigurableTeam(SpaceId? spaceId, TeamId id, string name, string slug, string? description) : base(spaceId, id, name, slug) => Description = description;

    public List<UserId> MemberUserIds { get; private set; } = [];
    public List<NamedReferenceItem> ExternalSecurityGroups { get; private set; } = [];

    public void ChangeExternalSecurityGroups(IEnumerable<NamedReferenceItem> groups) => ExternalSecurityGroups = [.. groups];
    public void ChangeMembers(IEnumerable<UserId> userIds) => MemberUserIds = [.. userIds];

    public void AddTeamMember(UserId userId)
    {
        // Adding an id that is already present does nothing; ChangeMembers copies its input as
        // given, duplicates included.
        if (!MemberUserIds.Contains(userId))
            MemberUserIds.Add(userId);
    }
}
