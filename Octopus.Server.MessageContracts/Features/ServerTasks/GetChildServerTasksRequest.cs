/*
 * Asks for the server tasks whose parent is the given task.
 */
namespace Octopus.Server.MessageContracts.Features.ServerTasks;

public record GetChildServerTasksRequest(ServerTaskId ParentServerTaskId) : IRequest<GetChildServerTasksRequest, GetChildServerTasksResponse>;
