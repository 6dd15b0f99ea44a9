/*
 * Reads and writes recovery agent conversations in the document store. Each StoreConversation call
 * adds a new document with a freshly allocated id, so several conversations about one task can
 * build up. GetConversationEvents replays only the newest of them by creation time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Octopus.Core.Persistence;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.ServerTasks;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Server.MessageContracts.Features.Users;

namespace Octopus.AI.Features.RecoveryAgent;

/// <summary>
/// Keeps recovery agent conversations in the document store; the latest one about a task is the
/// one replayed.
/// </summary>
public class RecoveryAgentConversationRepository(IDocumentStore<RecoveryAgentConversation, string> store) : IRecoveryAgentConversationRepository
{
    public Task<IReadOnlyList<RecoveryAgentStreamEvent>> GetConversationEvents(SpaceId spaceId, ServerTaskId serverTaskId, CancellationToken cancellationToken)
    {
        // Filtered by both space and task and sorted newest first; only the first match is taken.
        var latest = store.Query()
            .Where(c => c.SpaceId == spaceId && c.ServerTaskId == serverTaskId)
            .OrderByDescending(c => c.Created)
            .FirstOrDefault();
        // No conversation, or JSON that reads as null, gives an empty list rather than null.
        IReadOnlyList<RecoveryAgentStreamEvent> events = latest is null
            ? []
            : JsonConvert.DeserializeObject<List<RecoveryAgentStreamEvent>>(latest.ConversationEventsJson) ?? [];
        // The query runs synchronously; the result is only wrapped in a completed task.
        return Task.FromResult(events);
    }

    public async Task StoreConversation(ServerTaskId serverTaskId, SpaceId spaceId, UserId userId, ProjectId projectId, string userPrompt, int? inputTokenCount, int? outputTokenCount, int? totalTokenCount, long durationMilliseconds, string traceId, string spanId, string conversationEventsJson, CancellationToken cancellationToken)
    {
        // Created is stamped with the current UTC time here, and GetConversationEvents orders by
        // it.
        await store.Add(new RecoveryAgentConversation
        {
            Id = await store.AllocateId(cancellationToken),
            ServerTaskId = serverTaskId,
            SpaceId = spaceId,
            UserId = userId,
            ProjectId = projectId,
            UserPrompt = userPrompt,
            InputTokenCount = inputTokenCount,
            OutputTokenCount = outputTokenCount,
            TotalTokenCount = totalTokenCount,
            DurationMilliseconds = durationMilliseconds,
            TraceId = traceId,
            SpanId = spanId,
            ConversationEventsJson = conversationEventsJson,
            Created = DateTimeOffset.UtcNow
        }, cancellationToken);
    }
}
