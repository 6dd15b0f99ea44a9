/*
 * Persistence contract for recovery agent conversations. One method reads back the typed stream
 * events recorded for a server task in a space. The other stores a finished conversation with its
 * prompt, token counts, duration, trace identifiers and the events as a JSON string.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.ServerTasks;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Server.MessageContracts.Features.Users;

namespace Octopus.AI.Features.RecoveryAgent;

public interface IRecoveryAgentConversationRepository
{
    Task<IReadOnlyList<RecoveryAgentStreamEvent>> GetConversationEvents(
        SpaceId spaceId,
        ServerTaskId serverTaskId,
        CancellationToken cancellationToken);

    /// <summary>
    /// The ID order differs from GetConversationEvents: the server task comes first, then the
    /// space.
    /// </summary>
    Task StoreConversation(
        ServerTaskId serverTaskId,
        SpaceId spaceId,
        UserId userId,
        ProjectId projectId,
        string userPrompt,
        int? inputTokenCount,
        int? outputTokenCount,
        int? totalTokenCount,
        long durationMilliseconds,
        string traceId,
        string spanId,
        string conversationEventsJson,
        CancellationToken cancellationToken);
}
