namespace Octopus.Server.MessageContracts.Features.Tenants;

/// <summary>Whether a document takes part in deployments without a tenant, with one, or both.</summary>
public enum TenantedDeploymentMode
{
    Untenanted,
    TenantedOrUntenanted,
    Tenanted
}
