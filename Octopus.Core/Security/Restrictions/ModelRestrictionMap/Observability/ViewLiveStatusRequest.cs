using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Server.MessageContracts.Features.Tenants;

namespace Octopus.Core.Security.Restrictions.ModelRestrictionMap.Observability;

/// <summary>Asks to view the live status of a project in an environment (and tenant).</summary>
public record ViewLiveStatusRequest(SpaceId SpaceId, ProjectId ProjectId, DeploymentEnvironmentId EnvironmentId, TenantId? TenantId);
