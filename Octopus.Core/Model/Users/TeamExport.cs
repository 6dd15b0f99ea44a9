/*
 * A settable export shape for a team whose strings default to empty and whose member and group
 * lists start empty, so readers need no null checks for them.
 */
using System.Collections.Generic;
using Octopus.Core.Resources;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Server.MessageContracts.Features.Users;

namespace Octopus.Core.Model.Users;

/// <summary>The export model of a team: its names, members and external security groups.</summary>
public class TeamExport
{
    public string Id { get; set; } = string.Empty;
    /// <summary>
    /// Left null unless set.
    /// </summary>
    public SpaceId? SpaceId { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Slug { get; set; } = string.Empty;
    public string? Description { get; set; }
    public List<UserId> MemberUserIds { get; set; } = [];
    public List<NamedReferenceItemExport> ExternalSecurityGroups { get; set; } = [];
}
