/*
 * Names where an offline drop is written, as a destination kind plus a folder path. Both are set
 * once in the constructor and are read-only outside the class.
 */
namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.StartExecution.Endpoints;

public class OfflineDropDestinationDto
{
    public OfflineDropDestinationDto(ExecutionsOfflineDropDestinationType offlineDropDestinationType, string dropFolderPath)
    {
        OfflineDropDestinationType = offlineDropDestinationType;
        DropFolderPath = dropFolderPath;
    }

    public ExecutionsOfflineDropDestinationType OfflineDropDestinationType { get; private set; }
    public string DropFolderPath { get; private set; }
}
