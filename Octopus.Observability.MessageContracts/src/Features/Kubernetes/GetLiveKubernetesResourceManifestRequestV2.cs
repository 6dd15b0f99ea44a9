using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Observability.MessageContracts.Features.Kubernetes;

/// <summary>Asks for the live and desired manifests of a resource a Kubernetes monitor reports, masked, with their diff.</summary>
[MessageContract]
public class GetLiveKubernetesResourceManifestRequestV2(SpaceId spaceId, ProjectId projectId, DeploymentEnvironmentId environmentId, ResourceSourceId sourceId, string desiredOrKubernetesMonitoredResourceId)
    : GetLiveResourceRequest(spaceId, projectId, environmentId, sourceId, desiredOrKubernetesMonitoredResourceId), IRequest<GetLiveKubernetesResourceManifestRequestV2, GetResourceManifestResponseV2>;
