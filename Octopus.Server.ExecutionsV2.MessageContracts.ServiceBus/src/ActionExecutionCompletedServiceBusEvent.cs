/*
 * NServiceBus event, marked as a message contract, that reports a finished action execution. It
 * names the modelling execution and its type, the project, the action id and action type, the
 * machine and a correlation id, and it reports the outcome only through the Failed flag.
 */
using NServiceBus;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Diagnostics;
using Octopus.Server.MessageContracts.Features.Machines;
using Octopus.Server.MessageContracts.Features.Projects;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus;

[MessageContract]
public class ActionExecutionCompletedServiceBusEvent : IEvent
{
  public ActionExecutionCompletedServiceBusEvent(ModellingExecutionId executionId, ExecutionType executionType, ProjectId projectId, string actionId, string actionType, MachineId machineId, CorrelationId correlationId, bool failed)
  {
    ExecutionId = executionId;
    ExecutionType = executionType;
    ProjectId = projectId;
    ActionId = actionId;
    ActionType = actionType;
    MachineId = machineId;
    CorrelationId = correlationId;
    Failed = failed;
  }

  public ModellingExecutionId ExecutionId { get; }
  public ExecutionType ExecutionType { get; }
  public ProjectId ProjectId { get; }
  public string ActionId { get; }
  public string ActionType { get; }
  public MachineId MachineId { get; }
  public CorrelationId CorrelationId { get; }
  /// <summary>
  /// True means the action failed; no error detail travels with the event.
  /// </summary>
  public bool Failed { get; }
}
