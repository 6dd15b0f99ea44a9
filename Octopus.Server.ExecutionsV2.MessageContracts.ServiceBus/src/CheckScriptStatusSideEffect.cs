/*
 * Machine side effect asking for a script's status to be checked. It carries the same identifier
 * chain as CancelScriptSideEffect, from process execution down to script execution, with the
 * machine id, action id, optional phase, worker and on-behalf-of target, task log correlation id
 * and command context. It also carries the server task correlation id. No value is validated or
 * copied.
 */
using System.Diagnostics;
using NServiceBus;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.StartExecution;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.Server.MessageContracts.Diagnostics;
using Octopus.Server.MessageContracts.Features.Machines;
using Octopus.ServiceBus.Abstractions;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus;

/// <summary>
/// The debugger summary shows only the phase, which is blank when CalamariExecutionPhase is null.
/// </summary>
[DebuggerDisplay("Phase: {CalamariExecutionPhase}")]
public class CheckScriptStatusSideEffect : IMachineSideEffect
{
  public CheckScriptStatusSideEffect(
    ScriptExecutionId scriptExecutionId,
    ProcessExecutionId processExecutionId,
    StepExecutionId stepExecutionId,
    MachineExecutionId machineExecutionId,
    ActionExecutionId actionExecutionId,
    CalamariExecutionId calamariExecutionId,
    MachineId machineId,
    CalamariExecutionPhase? calamariExecutionPhase,
    WorkerDto? workerArguments,
    CorrelationId serverTaskCorrelationId,
    string actionId,
    MachineId? deploymentTargetOnBehalfOf,
    CorrelationId taskLogCorrelationId,
    CommandContextDto commandContext)
  {
    ScriptExecutionId = scriptExecutionId;
    ProcessExecutionId = processExecutionId;
    StepExecutionId = stepExecutionId;
    MachineExecutionId = machineExecutionId;
    ActionExecutionId = actionExecutionId;
    CalamariExecutionId = calamariExecutionId;
    CalamariExecutionPhase = calamariExecutionPhase;
    MachineId = machineId;
    // ServerTaskCorrelationId is kept separate from TaskLogCorrelationId. Both are required
    // constructor arguments and nothing here links them, so callers must pass the intended value
    // to each.
    ServerTaskCorrelationId = serverTaskCorrelationId;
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
  public CalamariExecutionPhase? CalamariExecutionPhase { get; }
  public MachineId MachineId { get; }
  public CorrelationId ServerTaskCorrelationId { get; }
  /// <summary>
  /// WorkerArguments may be null, so handlers must check it before use.
  /// </summary>
  public WorkerDto? WorkerArguments { get; }
  public string ActionId { get; }
  public MachineId? DeploymentTargetOnBehalfOf { get; }
  public CorrelationId TaskLogCorrelationId { get; }
  public CommandContextDto CommandContext { get; }
}
