/*
 * An audit-log entry made from what an EventBuilder collected. The constructor copies the
 * builder's references and related document ids into lists of its own. ProjectId, EnvironmentId
 * and TenantId stay null until DenormalizeSpecialRelatedDocumentReferences fills them from the
 * related ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Octopus.Core.Persistence;
using Octopus.Data.Model;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Core.Model.Events;

/// <summary>An entry of the audit log.</summary>
public class Event : IId
{
    public static EventBuilder Build(EventCategory category, SpaceId? spaceId) => new(category, spaceId);
    /// <summary>
    /// Builds an event that belongs to no space.
    /// </summary>
    public static EventBuilder Build(EventCategory category) => new(category, null);

    public Event(string id, EventCategory category, SpaceId? spaceId, string message, DateTimeOffset occurred, IReadOnlyList<EventReference> messageReferences, IReadOnlyList<string> relatedDocumentIds)
    {
        Id = id;
        Category = category;
        SpaceId = spaceId;
        Message = message;
        Occurred = occurred;
        // The spread copies into a new list, so the event does not share the caller's list.
        MessageReferences = [.. messageReferences];
        RelatedDocumentIds = [.. relatedDocumentIds];
    }

    public string Id { get; private set; }
    public EventCategory Category { get; }
    public SpaceId? SpaceId { get; }
    public string Message { get; }
    public DateTimeOffset Occurred { get; }
    public List<EventReference> MessageReferences { get; }
    public List<string> RelatedDocumentIds { get; }
    public string? Details { get; init; }
    public string? UserId { get; set; }
    public string? Username { get; set; }
    /// <summary>
    /// The project, environment and tenant among the related documents, kept beside them for
    /// filtering.
    /// </summary>
    public ChangeDetails? ChangeDetails { get; set; }
    /// <summary>The project, environment and tenant among the related documents, kept beside them for filtering.</summary>
    public string? ProjectId { get; private set; }
    public string? EnvironmentId { get; private set; }
    public string? TenantId { get; private set; }

    /// <summary>The related document of the given type (told by its id prefix), or null.</summary>
    public string? GetRelatedDocumentOrDefault<TDocument>()
        => RelatedDocumentIds.FirstOrDefault(id => id.StartsWith(DocumentTypeExtensions.IdPrefix(typeof(TDocument)) + "-", StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Each field gets the first related id with its prefix, compared ignoring case, and null if
    /// none has it. Related ids ["Projects-1", "projects-9"] give ProjectId "Projects-1". Calling
    /// it again recomputes and overwrites all three fields.
    /// </summary>
    public void DenormalizeSpecialRelatedDocumentReferences()
    {
        ProjectId = RelatedDocumentIds.FirstOrDefault(id => id.StartsWith("Projects-", StringComparison.OrdinalIgnoreCase));
        EnvironmentId = RelatedDocumentIds.FirstOrDefault(id => id.StartsWith("Environments-", StringComparison.OrdinalIgnoreCase));
        TenantId = RelatedDocumentIds.FirstOrDefault(id => id.StartsWith("Tenants-", StringComparison.OrdinalIgnoreCase));
    }
}
