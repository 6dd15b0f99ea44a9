/*
 * Tenancy modes for a deployment; Untenanted is value 0 and therefore the default.
 */
namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus
{
    public enum ExecutionsTenantedDeploymentMode
    {
        Untenanted,
        TenantedOrUntenanted,
        Tenanted
    }
}
