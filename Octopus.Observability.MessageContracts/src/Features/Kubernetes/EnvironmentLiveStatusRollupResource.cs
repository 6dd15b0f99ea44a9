/*
 * Has the same three fields and constructor as EnvironmentLiveStatusResource: an environment, an
 * optional tenant and a status string. All three are set once and readable only outside the class.
 */
using System.ComponentModel.DataAnnotations;
using Octopus.Server.MessageContracts.Attributes;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Tenants;

namespace Octopus.Observability.MessageContracts.Features.Kubernetes;

/// <summary>The rolled-up live status of a project in one environment, for one tenant or none.</summary>
public class EnvironmentLiveStatusRollupResource
{
    public EnvironmentLiveStatusRollupResource(DeploymentEnvironmentId environmentId, TenantId? tenantId, string status)
    {
        EnvironmentId = environmentId;
        TenantId = tenantId;
        Status = status;
    }

    [Required] public DeploymentEnvironmentId EnvironmentId { get; private set; }

    /// <summary>
    /// Null stands for the untenanted case.
    /// </summary>
    [Optional] public TenantId? TenantId { get; private set; }

    /// <summary>
    /// Not constrained here; any string passes, though Required rejects null or empty.
    /// </summary>
    [Required] public string Status { get; private set; }
}
