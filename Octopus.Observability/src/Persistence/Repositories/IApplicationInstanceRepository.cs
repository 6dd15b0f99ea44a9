/*
 * Looks up an application instance either by its own id or by its space, project, environment and
 * optional tenant. Both lookups return null when nothing matches.
 */
using Octopus.Observability.MessageContracts.Features.Kubernetes;
using Octopus.Observability.Models;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Server.MessageContracts.Features.Tenants;
using System.Threading;
using System.Threading.Tasks;

namespace Octopus.Observability.Persistence.Repositories;

public interface IApplicationInstanceRepository
{
    /// <summary>
    /// A null tenantId selects the untenanted instance for that project and environment.
    /// </summary>
    Task<ApplicationInstance?> Get(SpaceId spaceId, ProjectId projectId, DeploymentEnvironmentId environmentId, TenantId? tenantId, CancellationToken cancellationToken);
    Task<ApplicationInstance?> Get(ApplicationInstanceId id, CancellationToken cancellationToken);
}
