/*
 * The server task queued for a project import, or null if none was.
 */
using Octopus.Server.MessageContracts.Features.ServerTasks;

namespace Octopus.Core.Features.Projects.MessageContracts;

public record ImportProjectResponse(ServerTaskId? TaskId);
