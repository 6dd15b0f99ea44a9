/*
 * One stored document per recovery agent conversation: who asked about which server task, the
 * prompt, the token use and duration, the trace ids, and the whole event stream serialized as
 * JSON.
 */
using System;
using Octopus.Data.Model;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.ServerTasks;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Server.MessageContracts.Features.Users;

namespace Octopus.AI.Features.RecoveryAgent;

/// <summary>
/// One stored recovery agent conversation about a server task, with its events as JSON.
/// </summary>
public class RecoveryAgentConversation : IId
{
    public required string Id { get; init; }
    public required ServerTaskId ServerTaskId { get; init; }
    public required SpaceId SpaceId { get; init; }
    public required UserId UserId { get; init; }
    public ProjectId? ProjectId { get; init; }
    public required string UserPrompt { get; init; }
    public int? InputTokenCount { get; init; }
    public int? OutputTokenCount { get; init; }
    public int? TotalTokenCount { get; init; }
    public long DurationMilliseconds { get; init; }
    public string TraceId { get; init; } = string.Empty;
    public string SpanId { get; init; } = string.Empty;
    /// <summary>
    /// Read back as a list of RecoveryAgentStreamEvent when the conversation is replayed.
    /// </summary>
    public required string ConversationEventsJson { get; init; }
    /// <summary>
    /// The repository sets this to the UTC time of storing; the newest per task is the one
    /// replayed.
    /// </summary>
    public DateTimeOffset Created { get; init; }
}
