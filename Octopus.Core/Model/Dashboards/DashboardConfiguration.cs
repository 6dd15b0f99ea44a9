/*
 * A user's dashboard filter in a space: the included environment, project, project group and
 * tenant ids, plus tenant tags, all kept as plain strings.
 */
using System.Collections.Generic;
using Octopus.Core.Model.Spaces;
using Octopus.Data.Model;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Core.Model.Dashboards;

/// <summary>A user's filter of the dashboard of a space: the environments, projects and tenant tags shown.</summary>
public class DashboardConfiguration(string id, SpaceId spaceId, string name, string userId) : IId, INamed, IMayHaveSpace
{
    public string Id { get; private set; } = id;
    public SpaceId SpaceId { get; private set; } = spaceId;
    public string Name { get; private set; } = name;
    public string UserId { get; private set; } = userId;
    /// <summary>
    /// Each list starts empty and has a private setter; this class offers no method to change it.
    /// </summary>
    public List<string> IncludedEnvironmentIds { get; private set; } = [];
    public List<string> IncludedProjectIds { get; private set; } = [];
    public List<string> IncludedProjectGroupIds { get; private set; } = [];
    public List<string> IncludedTenantIds { get; private set; } = [];
    public List<string> TenantTags { get; private set; } = [];

    /// <summary>
    /// Explicit implementation returns the non-nullable space id through the interface's nullable
    /// property.
    /// </summary>
    SpaceId? IMayHaveSpace.SpaceId => SpaceId;
}
