/*
 * Immutable side-effect message about a script execution on a machine. It carries the execution
 * chain from process down to the Calamari execution, the machine, the phase, worker settings, the
 * action id, an optional target acted on behalf of, a task-log correlation id and the command
 * context. Every value is set once through the primary constructor and exposed through get-only
 * properties, so an instance cannot change after it is raised.
 */
using System;
using System.Diagnostics;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.StartExecution;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.Server.MessageContracts.Features.Machines;
using Octopus.Server.MessageContracts.Diagnostics;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus
{
    [Obsolete("This side effect should no longer be used. Raise the non-blocking CleanupTentacleWorkspaceSideEffect instead.")]
    [DebuggerDisplay("Phase: {" + nameof(CalamariExecutionPhase) + "}")]
    public class CompleteScriptSideEffect(
        ScriptExecutionId scriptExecutionId,
        ProcessExecutionId processExecutionId,
        StepExecutionId stepExecutionId,
        MachineExecutionId machineExecutionId,
        ActionExecutionId actionExecutionId,
        CalamariExecutionId calamariExecutionId,
        MachineId machineId,
        CalamariExecutionPhase calamariExecutionPhase,
        WorkerDto workerArguments,
        string actionId,
        MachineId deploymentTargetOnBehalfOf,
        CorrelationId taskLogCorrelationId,
        CommandContextDto commandContext)
        : IMachineSideEffect
    {
        public ScriptExecutionId ScriptExecutionId { get; } = scriptExecutionId;

        public ProcessExecutionId ProcessExecutionId { get; } = processExecutionId;

        public StepExecutionId StepExecutionId { get; } = stepExecutionId;

        public MachineExecutionId MachineExecutionId { get; } = machineExecutionId;

        public ActionExecutionId ActionExecutionId { get; } = actionExecutionId;

        public CalamariExecutionId CalamariExecutionId { get; } = calamariExecutionId;

        public MachineId MachineId { get; } = machineId;

        public CalamariExecutionPhase CalamariExecutionPhase { get; } = calamariExecutionPhase;

        public WorkerDto? WorkerArguments { get; } = workerArguments;

        public string ActionId { get; } = actionId;

        /// <summary>
        /// Nullable, unlike MachineId, and the constructor does no checks, so a null argument is
        /// stored as given.
        /// </summary>
        public MachineId? DeploymentTargetOnBehalfOf { get; } = deploymentTargetOnBehalfOf;

        public CorrelationId TaskLogCorrelationId { get; } = taskLogCorrelationId;

        public CommandContextDto CommandContext { get; } = commandContext;
    }
}
