/*
 * Machine side effect to cancel a script. It carries the identifier chain from process execution
 * through step, machine, action and Calamari execution down to the script execution, plus the
 * machine id, action id, task log correlation id and a serialized command context. The optional
 * phase, worker and on-behalf-of deployment target may be null. Its fields match
 * CleanUpTentacleWorkspaceSideEffect exactly, and they match CheckScriptStatusSideEffect except
 * that this type has no server task correlation id.
 */
using NServiceBus;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.StartExecution;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.Server.MessageContracts.Diagnostics;
using Octopus.Server.MessageContracts.Features.Machines;
using Octopus.ServiceBus.Abstractions;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus;

public class CancelScriptSideEffect : IMachineSideEffect
{
  public CancelScriptSideEffect(
    ScriptExecutionId scriptExecutionId,
    ProcessExecutionId processExecutionId,
    StepExecutionId stepExecutionId,
    MachineExecutionId machineExecutionId,
    ActionExecutionId actionExecutionId,
    CalamariExecutionId calamariExecutionId,
    MachineId machineId,
    CalamariExecutionPhase? calamariExecutionPhase,
    WorkerDto? workerArguments,
    string actionId,
    MachineId? deploymentTargetOnBehalfOf,
    CorrelationId taskLogCorrelationId,
    CommandContextDto commandContext)
  {
    // Values are assigned as given with no checks, so a wrong or mismatched id only shows up where
    // a handler uses it.
    ScriptExecutionId = scriptExecutionId;
    ProcessExecutionId = processExecutionId;
    StepExecutionId = stepExecutionId;
    MachineExecutionId = machineExecutionId;
    ActionExecutionId = actionExecutionId;
    CalamariExecutionId = calamariExecutionId;
    MachineId = machineId;
    CalamariExecutionPhase = calamariExecutionPhase;
    WorkerArguments = workerArguments;
    ActionId = actionId;
    DeploymentTargetOnBehalfOf = deploymentTargetOnBehalfOf;
    TaskLogCorrelationId = taskLogCorrelationId;
    CommandContext = commandContext;
  }

  public ScriptExecutionId ScriptExecutionId { get; }
  public ProcessExecutionId ProcessExecutionId { get; }
  public StepExecutionId StepExecutionId { get; }
  public MachineExecutionId MachineExecutionId { get; }
  public ActionExecutionId ActionExecutionId { get; }
  public CalamariExecutionId CalamariExecutionId { get; }
  public MachineId MachineId { get; }
  public CalamariExecutionPhase? CalamariExecutionPhase { get; }
  public WorkerDto? WorkerArguments { get; }
  public string ActionId { get; }
  public MachineId? DeploymentTargetOnBehalfOf { get; }
  public CorrelationId TaskLogCorrelationId { get; }
  public CommandContextDto CommandContext { get; }
}
