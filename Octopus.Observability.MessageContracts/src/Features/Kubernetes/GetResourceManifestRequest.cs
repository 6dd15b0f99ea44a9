/*
 * Describes a request for the manifest of one monitored Kubernetes resource, located by space,
 * project, environment and machine. The IRequest generic pairs it with
 * GetResourceManifestResponse. Callers build it through the five-argument constructor and may then
 * set TenantId, the only property writable after construction.
 */
using System.ComponentModel.DataAnnotations;
using Octopus.Server.MessageContracts;
using Octopus.Observability.MessageContracts.Features.Kubernetes;
using Octopus.Server.MessageContracts.Attributes;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Machines;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Server.MessageContracts.Features.Tenants;
using Octopus.Observability.MessageContracts;

namespace Octopus.Observability.MessageContracts.Features.Kubernetes
{
    public class GetResourceManifestRequest: IRequest<GetResourceManifestRequest, GetResourceManifestResponse>
    {   
        /// <summary>
        /// Leaves every property at its initializer, so the required ids stay null unless they are
        /// assigned through their private setters.
        /// </summary>
        protected GetResourceManifestRequest() {}
        public GetResourceManifestRequest(SpaceId spaceId, ProjectId projectId, DeploymentEnvironmentId environmentId, MachineId machineId,
            string desiredOrKubernetesMonitoredResourceId)
        {
            SpaceId = spaceId;
            ProjectId = projectId;
            EnvironmentId = environmentId;
            MachineId = machineId;
            DesiredOrKubernetesMonitoredResourceId = desiredOrKubernetesMonitoredResourceId;
        }
        [Required] public SpaceId SpaceId { get; private set; } = default!;
        [Required] public ProjectId ProjectId { get; private set; } = default!;
        [Required] public DeploymentEnvironmentId EnvironmentId { get; private set; } = default!;
        /// <summary>
        /// Nullable and publicly settable, so a request without a tenant simply leaves it null.
        /// </summary>
        [Optional] public TenantId? TenantId { get; set; }
        [Required] public MachineId MachineId { get; private set; } = default!;
        [Required] public string DesiredOrKubernetesMonitoredResourceId { get; private set; } = default!;
    }
}
