using System.Collections.Generic;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Tenants;

namespace Octopus.Core.Features.DashboardConfiguration;

/// <summary>What a dashboard shows; an empty list means no restriction on that kind.</summary>
public record LoadedDashboardConfiguration(
    IReadOnlyCollection<ProjectId> IncludedProjectIds,
    IReadOnlyCollection<string> IncludedProjectGroupIds,
    IReadOnlyCollection<DeploymentEnvironmentId> IncludedEnvironmentIds,
    IReadOnlyCollection<TenantId> IncludedTenantIds,
    IReadOnlyCollection<string> IncludedTenantTags);
