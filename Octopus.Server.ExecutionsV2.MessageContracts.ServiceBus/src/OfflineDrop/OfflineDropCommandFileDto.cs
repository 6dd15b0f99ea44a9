/*
 * Pairs a command file's path with its text contents.
 */
namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.OfflineDrop;

public record OfflineDropCommandFileDto(string Path, string Contents);
