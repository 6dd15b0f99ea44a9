using System.Collections.Generic;

namespace Octopus.Server.MessageContracts;

/// <summary>An action of a step: its type and its properties (scripts, parameters, …).</summary>
public class DeploymentActionResource
{
    public string Id { get; init; } = string.Empty;
    public required string Name { get; init; }
    public required string ActionType { get; init; }
    public Dictionary<string, string> Properties { get; init; } = new();
}
