using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Observability.MessageContracts.Features.Kubernetes;

/// <summary>Asks for one resource a Kubernetes monitor reports, with the tree beneath it and its manifest summaries.</summary>
[MessageContract]
public class GetLiveKubernetesResourceRequest(SpaceId spaceId, ProjectId projectId, DeploymentEnvironmentId environmentId, ResourceSourceId sourceId, string desiredOrKubernetesMonitoredResourceId)
    : GetLiveResourceRequest(spaceId, projectId, environmentId, sourceId, desiredOrKubernetesMonitoredResourceId), IRequest<GetLiveKubernetesResourceRequest, GetResourceResponse>;
