/*
 * Tentacle communication modes with implicit values: Polling is 0 and Listening is 1.
 */
namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus
{
    public enum ExecutionsTentacleCommunicationMode
    {
        Polling,
        Listening
    }
}
