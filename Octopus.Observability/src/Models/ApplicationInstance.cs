/*
 * Holds one application instance: the ids of its space, project, environment and tenant, its
 * deployment status, its last update time, and the desired resources that belong to it. Every
 * property has a private setter, so outside code can set values only through the constructor.
 */
using System.Collections.Generic;
using NodaTime;
using Octopus.Observability.MessageContracts.Features.Kubernetes;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Server.MessageContracts.Features.Tenants;

namespace Octopus.Observability.Models
{
    public class ApplicationInstance
    {
        /// <summary>
        /// A new instance always starts with IsDeleting false and an empty DesiredResources list,
        /// whatever the other arguments are.
        /// </summary>
        public ApplicationInstance(ApplicationInstanceId id, SpaceId spaceId, ProjectId projectId, DeploymentEnvironmentId environmentId, TenantId tenantId, Instant lastUpdated, ApplicationInstanceDeploymentStatus deploymentStatus)
        {
            Id = id;
            SpaceId = spaceId;
            ProjectId = projectId;
            EnvironmentId = environmentId;
            TenantId = tenantId;
            LastUpdated = lastUpdated;
            DeploymentStatus = deploymentStatus;
            IsDeleting = false;
        }

        public ApplicationInstanceId Id { get; private set; }
        public SpaceId SpaceId { get; private set; }
        public ProjectId ProjectId { get; private set; }
        public DeploymentEnvironmentId EnvironmentId { get; private set; }
        public TenantId TenantId { get; private set; }
        public ApplicationInstanceDeploymentStatus DeploymentStatus { get; private set; }
        public bool IsDeleting { get; private set; }
        /// <summary>
        /// Starts as an empty list so the collection is never null after construction, even though
        /// the constructor does not fill it.
        /// </summary>
        public ICollection<DesiredResource> DesiredResources { get; private set; } = new List<DesiredResource>();
        public Instant LastUpdated { get; private set; }

        /// <summary>
        /// No constructor assigns this, so it is null on a freshly constructed instance.
        /// </summary>
        public byte[] DataVersion { get; private set; }
        
    }
}
