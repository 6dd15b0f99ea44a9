using System;
using System.Collections.Generic;
using Octopus.Data.Model;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Core.Model.Events;

/// <summary>An entry of the audit log.</summary>
public class Event : IId
{
    public static EventBuilder Build(EventCategory category, SpaceId? spaceId) => new(category, spaceId);

    public static EventBuilder Build(EventCategory category) => new(category, null);

    public Event(string id, EventCategory category, SpaceId? spaceId, string message, DateTimeOffset occurred, IReadOnlyList<EventReference> messageReferences, IReadOnlyList<string> relatedDocumentIds)
    {
        Id = id;
        Category = category;
        SpaceId = spaceId;
        Message = message;
        Occurred = occurred;
        MessageReferences = messageReferences;
        RelatedDocumentIds = relatedDocumentIds;
    }

    public string Id { get; }
    public EventCategory Category { get; }
    public SpaceId? SpaceId { get; }
    public string Message { get; }
    public DateTimeOffset Occurred { get; }
    public IReadOnlyList<EventReference> MessageReferences { get; }
    public IReadOnlyList<string> RelatedDocumentIds { get; }
    public string? Details { get; init; }
}
