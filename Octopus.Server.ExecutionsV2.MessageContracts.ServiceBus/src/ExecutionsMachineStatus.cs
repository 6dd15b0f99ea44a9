/*
 * Machine health states, from Healthy with implicit value 0 to Unavailable with value 3.
 */
namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus
{
    public enum ExecutionsMachineStatus
    {
        Healthy,
        HasWarnings,
        Unhealthy,
        Unavailable
    }
}
