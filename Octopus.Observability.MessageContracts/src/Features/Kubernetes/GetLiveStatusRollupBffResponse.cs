/*
 * Answers the rollup request with one status string and when it was last updated. It echoes back
 * the space, project, environment and tenant it was asked about, so the caller can match the
 * answer to its request.
 */
using NodaTime;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Server.MessageContracts.Features.Tenants;

namespace Octopus.Observability.MessageContracts.Features.Kubernetes;

/// <summary>
/// Properties are get-only and set from the primary constructor. Unlike the request, none carries
/// Required or Optional.
/// </summary>
[MessageContract]
public class GetLiveStatusRollupBffResponse(string status, Instant lastUpdated, SpaceId spaceId, ProjectId projectId, DeploymentEnvironmentId environmentId, TenantId? tenantId)
{
    public string Status { get; } = status;
    public Instant LastUpdated { get; } = lastUpdated;
    public SpaceId SpaceId { get; } = spaceId;
    public ProjectId ProjectId { get; } = projectId;
    public DeploymentEnvironmentId EnvironmentId { get; } = environmentId;
    /// <summary>
    /// Null when the status is for the untenanted instance.
    /// </summary>
    public TenantId? TenantId { get; } = tenantId;
}
