namespace Octopus.Server.MessageContracts.Features.ServerTasks;

/// <summary>What a user chose when a task asked for guidance on a failure.</summary>
public enum GuidanceOutcome
{
}
