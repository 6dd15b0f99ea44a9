using System.ComponentModel.DataAnnotations;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Attributes;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Server.MessageContracts.Features.Tenants;

namespace Octopus.Observability.MessageContracts.Features.Kubernetes;

/// <summary>Asks for a project's live status in an environment (and tenant): its summary and, unless SummaryOnly, the resources by machine and Argo CD application.</summary>
[MessageContract]
public class GetLiveStatusRequest(SpaceId spaceId, ProjectId projectId, DeploymentEnvironmentId environmentId, TenantId? tenantId)
    : IRequest<GetLiveStatusRequest, GetLiveStatusResponse>, ISpaceScoped
{
    [Required] public SpaceId SpaceId { get; set; } = spaceId;
    [Required] public ProjectId ProjectId { get; set; } = projectId;
    [Required] public DeploymentEnvironmentId EnvironmentId { get; set; } = environmentId;
    [Optional] public TenantId? TenantId { get; set; } = tenantId;
    [Optional] public bool SummaryOnly { get; set; }
}
