namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus;

/// <summary>Marks an executions message that every executions endpoint receives.</summary>
public interface IExecutionsBroadcastMessage;
