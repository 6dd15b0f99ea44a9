/*
 * Looks up the project context for a server task within a space, asynchronously and with
 * cancellation.
 */
using System.Threading;
using System.Threading.Tasks;
using Octopus.Server.MessageContracts.Features.ServerTasks;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.AI;

public interface IAIChatContextFactory
{
    Task<AIChatProjectContext> GetProjectContextForServerTask(
        SpaceId spaceId,
        ServerTaskId serverTaskId,
        CancellationToken cancellationToken);
}
