/*
 * Where an offline drop goes: to an artifact or to a file system.
 */
namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus
{
    public enum ExecutionsOfflineDropDestinationType
    {
        Artifact,
        FileSystem
    }
}
