namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.StartExecution;

/// <summary>What a user chose when an execution asked for guidance on a failure (the executions' copy of <c>GuidanceOutcome</c>).</summary>
public enum ExecutionsGuidanceOutcome
{
}
