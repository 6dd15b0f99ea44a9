namespace Octopus.Server.MessageContracts;

/// <summary>One element of a deployment or runbook process.</summary>
public abstract class ProcessElementResource
{
    public string Id { get; init; } = string.Empty;
    public required string Name { get; init; }
}
