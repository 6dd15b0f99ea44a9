/*
 * Reply listing the child server tasks as a read-only list.
 */
using System.Collections.Generic;

namespace Octopus.Server.MessageContracts.Features.ServerTasks;

public record GetChildServerTasksResponse(IReadOnlyList<ServerTaskResource> ChildServerTasks);
