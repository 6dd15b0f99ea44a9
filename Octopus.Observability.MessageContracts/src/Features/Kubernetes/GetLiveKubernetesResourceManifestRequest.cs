using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Observability.MessageContracts.Features.Kubernetes;

/// <summary>The first form of the manifest request: the live manifest is required in its answer.</summary>
[MessageContract]
public class GetLiveKubernetesResourceManifestRequest(SpaceId spaceId, ProjectId projectId, DeploymentEnvironmentId environmentId, ResourceSourceId sourceId, string desiredOrKubernetesMonitoredResourceId)
    : GetLiveResourceRequest(spaceId, projectId, environmentId, sourceId, desiredOrKubernetesMonitoredResourceId), IRequest<GetLiveKubernetesResourceManifestRequest, GetResourceManifestResponse>;
