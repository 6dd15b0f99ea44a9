/*
 * One environment row for a tenant variable that repeats the variable's id, tenant, owner and
 * template; TenantVariable.ChangeVariableScopes creates one row for each environment id.
 */
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Tenants;

namespace Octopus.Core.Model.Variables;

/// <summary>An environment a tenant's variable value applies to.</summary>
public class TenantVariableScope(string tenantVariableId, TenantId tenantId, string ownerId, string variableTemplateId, DeploymentEnvironmentId environmentId)
{
    /// <summary>
    /// Values are fixed at construction because the setters are private.
    /// </summary>
    public string TenantVariableId { get; private set; } = tenantVariableId;
    public TenantId TenantId { get; private set; } = tenantId;
    public string OwnerId { get; private set; } = ownerId;
    public string VariableTemplateId { get; private set; } = variableTemplateId;
    public DeploymentEnvironmentId EnvironmentId { get; private set; } = environmentId;
}
