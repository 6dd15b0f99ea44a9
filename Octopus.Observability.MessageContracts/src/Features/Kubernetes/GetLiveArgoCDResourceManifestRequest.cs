using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Observability.MessageContracts.Features.Kubernetes;

/// <summary>Asks for the manifests of one resource an Argo CD gateway reports (or, under the gateway's id, the application's target manifest).</summary>
[MessageContract]
public class GetLiveArgoCDResourceManifestRequest(SpaceId spaceId, ProjectId projectId, DeploymentEnvironmentId environmentId, ResourceSourceId sourceId, string desiredOrKubernetesMonitoredResourceId)
    : GetLiveResourceRequest(spaceId, projectId, environmentId, sourceId, desiredOrKubernetesMonitoredResourceId), IRequest<GetLiveArgoCDResourceManifestRequest, GetResourceManifestResponse>;
