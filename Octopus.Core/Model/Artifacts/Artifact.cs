using System;
using Octopus.Data.Model;
using Octopus.Server.MessageContracts.Features.ServerTasks;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Core.Model.Artifacts;

/// <summary>A file attached to a server task; its content is kept in the attachment store.</summary>
public class Artifact(string id, SpaceId? spaceId, ServerTaskId serverTaskId, string filename, string logCorrelationId, DateTimeOffset created) : IId
{
    public string Id { get; } = id;
    public SpaceId? SpaceId { get; } = spaceId;
    public string ServerTaskId { get; } = serverTaskId.Value;
    public string Filename { get; } = filename;
    public string LogCorrelationId { get; } = logCorrelationId;
    public DateTimeOffset Created { get; } = created;
    public AttachmentKey ContentAttachmentKey { get; set; } = new(id);
}
