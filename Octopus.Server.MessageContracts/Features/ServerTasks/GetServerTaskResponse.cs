/*
 * Reply to GetServerTaskRequest, wrapping the ServerTaskResource found.
 */
namespace Octopus.Server.MessageContracts.Features.ServerTasks;

public record GetServerTaskResponse(ServerTaskResource Task);
