/*
 * A tenant as messages carry it: its id, name and disabled flag, and environment ids listed per
 * project id; that map starts empty, not null.
 */
using System.Collections.Generic;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Projects;

namespace Octopus.Server.MessageContracts.Features.Tenants;

public class TenantResource
{
    public required string Id { get; init; }
    public required string Name { get; init; }
    public Dictionary<ProjectId, List<DeploymentEnvironmentId>> ProjectEnvironments { get; init; } = new();
    public bool IsDisabled { get; init; }
}
