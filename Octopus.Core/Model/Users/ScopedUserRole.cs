/*
 * Links a user role to a team, optionally within a space, and narrows it by lists of project
 * groups, projects, environments and tenants, each held as small records. Each Change…InScope
 * method drops null ids and rebuilds its list from the rest, replacing what was there. The team id
 * is stored as its plain string value.
 */
using System.Collections.Generic;
using System.Linq;
using Octopus.Core.Model.Spaces;
using Octopus.Data.Model;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.ProjectGroups;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Server.MessageContracts.Features.Teams;
using Octopus.Server.MessageContracts.Features.Tenants;

namespace Octopus.Core.Model.Users;

/// <summary>A user role given to a team within a space (or the system).</summary>
public class ScopedUserRole(string id, SpaceId? spaceId, string userRoleId, TeamId teamId) : IId, IMayHaveSpace
{
    /// <summary>
    /// Fixed ids for the built-in role assignments; each name pairs a team with system or
    /// default-space scope.
    /// </summary>
    public const string OctopusAdministratorsSystem = "scopeduserroles-administrators-system";
    public const string OctopusAdministratorsDefault = "scopeduserroles-administrators-default";
    public const string OctopusManagersSystem = "scopeduserroles-managers-system";
    public const string OctopusManagersDefault = "scopeduserroles-managers-default";
    public const string OctopusSpaceManagersDefault = "scopeduserroles-spacemanagers-default";

    public string Id { get; private set; } = id;
    public SpaceId? SpaceId { get; private set; } = spaceId;
    public string UserRoleId { get; private set; } = userRoleId;
    /// <summary>
    /// Only the string value of the TeamId is kept, and ChangeTeam stores it the same way.
    /// </summary>
    public string TeamId { get; private set; } = teamId.Value;
    public List<ScopedProjectGroup> ProjectGroupsInScope { get; private set; } = [];
    public List<ScopedProject> ProjectsInScope { get; private set; } = [];
    public List<ScopedDeploymentEnvironment> DeploymentEnvironmentsInScope { get; private set; } = [];
    public List<ScopedTenant> TenantsInScope { get; private set; } = [];

    public void ChangeTeam(TeamId teamId) => TeamId = teamId.Value;
    public void ChangeUserRole(string userRoleId) => UserRoleId = userRoleId;
    /// <summary>
    /// OfType drops nulls, so ids [a, null, b] give two ScopedProjectGroup records holding a.Value
    /// and b.Value; an empty input clears the scope.
    /// </summary>
    public void ChangeProjectGroupsInScope(IEnumerable<ProjectGroupId?> ids) => ProjectGroupsInScope = ids.OfType<ProjectGroupId>().Select(id => new ScopedProjectGroup(id.Value)).ToList();
    /// <summary>
    /// Unlike the project group records, these records keep the typed id.
    /// </summary>
    public void ChangeProjectsInScope(IEnumerable<ProjectId?> ids) => ProjectsInScope = ids.OfType<ProjectId>().Select(id => new ScopedProject(id)).ToList();
    public void ChangeDeploymentEnvironmentsInScope(IEnumerable<DeploymentEnvironmentId?> ids) => DeploymentEnvironmentsInScope = ids.OfType<DeploymentEnvironmentId>().Select(id => new ScopedDeploymentEnvironment(id)).ToList();
    public void ChangeTenantsInScope(IEnumerable<TenantId?> ids) => TenantsInScope = ids.OfType<TenantId>().Select(id => new ScopedTenant(id)).ToList();

    /// <summary>A project group the role is limited to.</summary>
    public record ScopedProjectGroup(string ProjectGroupId);
    /// <summary>A project the role is limited to.</summary>
    public record ScopedProject(ProjectId ProjectId);
    /// <summary>An environment the role is limited to.</summary>
    public record ScopedDeploymentEnvironment(DeploymentEnvironmentId DeploymentEnvironmentId);
    /// <summary>A tenant the role is limited to.</summary>
    public record ScopedTenant(TenantId TenantId);
}
