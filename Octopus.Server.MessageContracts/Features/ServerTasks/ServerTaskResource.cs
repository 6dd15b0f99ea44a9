using System.Collections.Generic;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Server.MessageContracts.Features.ServerTasks;

/// <summary>A server task as the API shows it: its kind (Name), arguments, state and error.</summary>
public class ServerTaskResource
{
    public required ServerTaskId Id { get; init; }
    public SpaceId? SpaceId { get; init; }
    public required string Name { get; init; }
    public string Description { get; init; } = string.Empty;
    public string State { get; init; } = string.Empty;
    public string? ErrorMessage { get; init; }
    public IDictionary<string, object> Arguments { get; init; } = new Dictionary<string, object>();
}
