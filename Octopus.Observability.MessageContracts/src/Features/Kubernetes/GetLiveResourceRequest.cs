using System.ComponentModel.DataAnnotations;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Attributes;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Server.MessageContracts.Features.Tenants;

namespace Octopus.Observability.MessageContracts.Features.Kubernetes;

/// <summary>
/// Names one live resource of a project's instance in an environment (and tenant): by the source it came from
/// (a machine or an Argo CD application) and its desired-resource id, or its monitored id for a child.
/// </summary>
public abstract class GetLiveResourceRequest(SpaceId spaceId, ProjectId projectId, DeploymentEnvironmentId environmentId, ResourceSourceId sourceId, string desiredOrKubernetesMonitoredResourceId)
    : ISpaceScoped
{
    [Required] public SpaceId SpaceId { get; set; } = spaceId;
    [Required] public ProjectId ProjectId { get; set; } = projectId;
    [Required] public DeploymentEnvironmentId EnvironmentId { get; set; } = environmentId;
    [Optional] public TenantId? TenantId { get; set; }
    [Required] public ResourceSourceId SourceId { get; set; } = sourceId;
    [Required] public string DesiredOrKubernetesMonitoredResourceId { get; set; } = desiredOrKubernetesMonitoredResourceId;
}
