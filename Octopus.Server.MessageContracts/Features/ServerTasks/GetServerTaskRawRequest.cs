namespace Octopus.Server.MessageContracts.Features.ServerTasks;

/// <summary>The whole log of a server task as text.</summary>
public record GetServerTaskRawRequest(ServerTaskId ServerTaskId) : IRequest<GetServerTaskRawRequest, GetServerTaskRawResponse>;
