using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Tenants;

namespace Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;

/// <summary>What a deployment of the release to the environment (for the tenant, if any) would run.</summary>
public record GetPreviewRequest(ReleaseId ReleaseId, DeploymentEnvironmentId EnvironmentId) : IRequest<GetPreviewRequest, GetPreviewResponse>
{
    public TenantId? TenantId { get; set; }
}
