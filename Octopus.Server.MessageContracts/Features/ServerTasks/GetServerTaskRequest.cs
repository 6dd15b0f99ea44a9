/*
 * Fetches one server task by its id; GetServerTaskResponse answers.
 */
namespace Octopus.Server.MessageContracts.Features.ServerTasks;

public record GetServerTaskRequest(ServerTaskId ServerTaskId) : IRequest<GetServerTaskRequest, GetServerTaskResponse>;
