/*
 * Declares asynchronous lookups of deployment, environment, tenant, project, release and
 * server-task resources by typed id, each cancellable through its token.
 */
using System.Threading;
using System.Threading.Tasks;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Projects.Releases;
using Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;
using Octopus.Server.MessageContracts.Features.ServerTasks;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Server.MessageContracts.Features.Tenants;

namespace Octopus.Server.Extensibility.JiraIntegration.API;

public interface IJiraServiceDeskApiService
{
    /// <summary>
    /// A single DeploymentId is enough here, with no SpaceId given.
    /// </summary>
    Task<DeploymentResource> GetDeployment(DeploymentId deploymentId, CancellationToken cancellationToken);
    /// <summary>
    /// The environment, tenant and release lookups need a SpaceId as well as their own id, whereas
    /// the deployment, project and server-task lookups take their id alone.
    /// </summary>
    Task<BaseEnvironmentV2Resource> GetDeploymentEnvironment(SpaceId spaceId, DeploymentEnvironmentId deploymentEnvironmentId, CancellationToken cancellationToken);
    Task<TenantResource> GetTenant(SpaceId spaceId, TenantId tenantId, CancellationToken cancellationToken);
    Task<ProjectResource> GetProject(ProjectId projectId, CancellationToken cancellationToken);
    Task<ReleaseResource> GetRelease(SpaceId spaceId, ReleaseId releaseId, CancellationToken cancellationToken);
    Task<TaskResource> GetServerTask(ServerTaskId serverTaskId, CancellationToken cancellationToken);
}
