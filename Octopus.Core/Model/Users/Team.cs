/*
 * Base for teams, holding id, space, name, slug and description, with Change methods that set each
 * field in place and WithId, which sets the id and returns the same instance. Built-in team ids
 * are constants, and a space's managers team id is the prefix followed by the space id value.
 * Export builds a TeamExport, filling members and external groups only for a ConfigurableTeam and
 * leaving them empty otherwise.
 */
using System.Linq;
using Octopus.Core.Model.Spaces;
using Octopus.Core.Resources;
using Octopus.Core.Serialization.ExportModel;
using Octopus.Data.Model;
using Octopus.Core.Model;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Server.MessageContracts.Features.Teams;

namespace Octopus.Core.Model.Users;

/// <summary>A team of users, of the system or of one space; the built-in teams have fixed ids.</summary>
public abstract class Team : IId, INamed, IMayHaveSpace, ICanChangeSlug, IExportable
{
    public const string EveryoneTeamId = "teams-everyone";
    public const string OctopusAdministratorsTeamId = "teams-administrators";
    public const string OctopusManagersTeamId = "teams-managers";
    public const string SpaceManagersTeamIdPrefix = "teams-spacemanagers-";
    public const string SpaceManagerTeamName = "Space Managers";
    /// <summary>
    /// Computed once, when the type is first used, from the default space id via
    /// SpaceManagersTeamIdFor.
    /// </summary>
    public static readonly string DefaultSpaceManagersTeamId = SpaceManagersTeamIdFor(DefaultIdentifiers.DefaultSpaceId);

    protected Team(SpaceId? spaceId, TeamId id, string name, string slug)
    {
        SpaceId = spaceId;
        Id = id.Value;
        Name = name;
        Slug = slug;
    }

    public string Id { get; private set; }
    public SpaceId? SpaceId { get; private set; }
    public string Name { get; private set; }
    public string Slug { get; private set; }

    /// <summary>
    /// A space id value of Spaces-1 gives teams-spacemanagers-Spaces-1.
    /// </summary>
    public static string SpaceManagersTeamIdFor(SpaceId spaceId) => SpaceManagersTeamIdPrefix + spaceId.Value;

    public string? Description { get; protected set; }

    /// <summary>
    /// Changes this instance and returns it, rather than returning a copy.
    /// </summary>
    public Team WithId(string id)
    {
        Id = id;
        return this;
    }

    public void ChangeSpaceId(SpaceId? spaceId) => SpaceId = spaceId;
    public void ChangeSlug(string slug) => Slug = slug;
    public void ChangeName(string name) => Name = name;
    public void ChangeDescription(string? description) => Description = description;

    /// <summary>An export carries a team as its export model: names, members and external security groups.</summary>
    public object Export() => new TeamExport
    {
        Id = Id, SpaceId = SpaceId, Name = Name, Slug = Slug, Description = Description,
        MemberUserIds = this is ConfigurableTeam configurable ? [.. configurable.MemberUserIds] : [],
        ExternalSecurityGroups = this is ConfigurableTeam team ? team.ExternalSecurityGroups.Select(g => new NamedReferenceItemExport { Id = g.Id, DisplayName = g.DisplayName, DisplayIdAndName = g.DisplayIdAndName }).ToList() : []
    };
}
