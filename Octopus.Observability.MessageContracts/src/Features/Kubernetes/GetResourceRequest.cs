/*
 * Describes a request for one monitored Kubernetes resource itself, scoped the same way as
 * GetResourceManifestRequest and paired with GetResourceResponse through IRequest. Apart from the
 * response type, its members match that manifest request one for one.
 */
using System.ComponentModel.DataAnnotations;
 using Octopus.Observability.MessageContracts;
using Octopus.Observability.MessageContracts.Features.Kubernetes;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Attributes;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Machines;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Server.MessageContracts.Features.Tenants;

namespace Octopus.Observability.MessageContracts.Features.Kubernetes
{
    public class GetResourceRequest: IRequest<GetResourceRequest, GetResourceResponse>
    {
        /// <summary>
        /// Sets every required value in one step, leaving TenantId for the caller to assign
        /// afterwards if needed.
        /// </summary>
        public GetResourceRequest(SpaceId spaceId, ProjectId projectId, DeploymentEnvironmentId environmentId, MachineId machineId,
            string desiredOrKubernetesMonitoredResourceId)
        {
            SpaceId = spaceId;
            ProjectId = projectId;
            EnvironmentId = environmentId;
            MachineId = machineId;
            DesiredOrKubernetesMonitoredResourceId = desiredOrKubernetesMonitoredResourceId;
        }
        protected GetResourceRequest() {}
        
        /// <summary>
        /// The default! initializers only silence nullable warnings, so after the protected
        /// constructor these properties really are null.
        /// </summary>
        [Required] public SpaceId SpaceId { get; private set; } = default!;
        [Required] public ProjectId ProjectId { get; private set; } = default!;
        [Required] public DeploymentEnvironmentId EnvironmentId { get; private set; } = default!;
        [Optional] public TenantId? TenantId { get; set; }
        [Required] public MachineId MachineId { get; private set; } = default!;
        [Required] public string DesiredOrKubernetesMonitoredResourceId { get; private set; } = default!;
    }
}
