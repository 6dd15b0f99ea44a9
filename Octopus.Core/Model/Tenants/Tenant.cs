using System.Collections.Generic;
using Octopus.Data.Model;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Variables;

namespace Octopus.Core.Model.Tenants;

/// <summary>
/// A tenant: the projects it is connected to, with the environments of each, and its tags.
/// </summary>
public class Tenant(string id, string name) : IId, INamed
{
    public string Id { get; } = id;
    public string Name { get; } = name;
    public Dictionary<ProjectId, List<DeploymentEnvironmentId>> ProjectEnvironments { get; init; } = new();
    public List<TenantTag> TenantTags { get; init; } = new();
    public bool IsDisabled { get; set; }
}
