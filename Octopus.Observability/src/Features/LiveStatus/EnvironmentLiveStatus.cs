/*
 * Pairs an environment id and a tenant id with that pair's live status string.
 */
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Tenants;

namespace Octopus.Observability.Features.LiveStatus;

public record EnvironmentLiveStatus(DeploymentEnvironmentId Id, TenantId TenantId, string Status);
