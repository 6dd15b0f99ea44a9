/*
 * Machine side effect to clean up the Tentacle workspace for a script execution. Its fields mirror
 * CancelScriptSideEffect one for one: the execution id chain from process to script, the machine
 * and action ids, the optional phase, worker and on-behalf-of target, the task log correlation id
 * and the serialized command context.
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
/// The debugger summary shows the phase alone, which is blank when it is null.
/// </summary>
[DebuggerDisplay("Phase: {CalamariExecutionPhase}")]
public class CleanUpTentacleWorkspaceSideEffect : IMachineSideEffect
{
  public CleanUpTentacleWorkspaceSideEffect(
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
    // Every argument is stored as given, without checks or copies. CommandContext keeps the
    // already serialized string, so this message never reads or validates it.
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
  /// <summary>
  /// WorkerArguments may be null, as may DeploymentTargetOnBehalfOf.
  /// </summary>
  public WorkerDto? WorkerArguments { get; }
  public string ActionId { get; }
  public MachineId? DeploymentTargetOnBehalfOf { get; }
  public CorrelationId TaskLogCorrelationId { get; }
  public CommandContextDto CommandContext { get; }
}
