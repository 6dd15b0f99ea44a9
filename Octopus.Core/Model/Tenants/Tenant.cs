using System.Collections.Generic;
using System.Linq;
using Octopus.Core.Model.Spaces;
using Octopus.Data.Model;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Server.MessageContracts.Features.Tenants;
using Octopus.Variables;

namespace Octopus.Core.Model.Tenants;

/// <summary>
/// A tenant: the projects it is connected to, with the environments of each, and its tags.
/// </summary>
public class Tenant(string id, string name) : IId, INamed, IMayHaveSpace, ITenant
{
    public string Id { get; } = id;
    public string Name { get; } = name;
    public SpaceId? SpaceId { get; init; }
    public Dictionary<ProjectId, List<DeploymentEnvironmentId>> ProjectEnvironments { get; init; } = new();
    public List<TenantTag> TenantTags { get; init; } = new();
    public bool IsDisabled { get; set; }

    public IEnumerable<ProjectId> GetConnectedProjectIds() => ProjectEnvironments.Keys.ToList();

    public void DisconnectProject(ProjectId projectId) => ProjectEnvironments.Remove(projectId);
}

public static class TenantProjectEnvironmentExtensions
{
    /// <summary>A connection of a tenant's ProjectEnvironments: the project, with its environments as the value.</summary>
    extension(KeyValuePair<ProjectId, List<DeploymentEnvironmentId>> projectEnvironment)
    {
        public ProjectId ProjectId => projectEnvironment.Key;
        public List<DeploymentEnvironmentId> DeploymentEnvironmentIds => projectEnvironment.Value;
    }
}
