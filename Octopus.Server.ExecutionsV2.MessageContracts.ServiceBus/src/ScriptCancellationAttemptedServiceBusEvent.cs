/*
 * NServiceBus event raised after an attempt to cancel a script. It carries the script, process,
 * step, machine, action and Calamari execution ids, plus the phase, timestamp, action id, target
 * machine, the command context for the next command, the process state and exit code, and the
 * script output and task logs. It is marked obsolete in favour of the V2 event, whose FromV1
 * method converts one of these into the newer shape.
 */
using NodaTime;
using NServiceBus;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.Machines;
using Octopus.ServiceBus.Abstractions;
using Octopus.Tentacle.Contracts;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus
{
    /// <summary>
    /// Still a contract type, so existing messages of this shape can be read and converted.
    /// </summary>
    [Obsolete($"Superseded by {nameof(ScriptCancellationAttemptedServiceBusEventV2)}")]
    [MessageContract]
    public class ScriptCancellationAttemptedServiceBusEvent(
        ScriptExecutionId scriptExecutionId,
        ProcessExecutionId processExecutionId,
        StepExecutionId stepExecutionId,
        MachineExecutionId machineExecutionId,
        ActionExecutionId actionExecutionId,
        CalamariExecutionId calamariExecutionId,
        CalamariExecutionPhase calamariExecutionPhase,
        Instant timestamp,
        string actionId,
        MachineId deploymentTargetOnBehalfOf,
        CommandContextDto contextForNextCommand,
        ProcessState processState,
        int exitCode,
        List<ProcessOutput> scriptOutput,
        List<LogEventDto> taskLogs
    )
        : IEvent, IEventWithTaskLogs, IHaveProcessExecutionId, IHaveStepExecutionId, ICanHaveMachineExecutionId
    {
        public ScriptExecutionId ScriptExecutionId { get; } = scriptExecutionId;
        public ProcessExecutionId ProcessExecutionId { get; } = processExecutionId;
        public StepExecutionId StepExecutionId { get; } = stepExecutionId;
        public MachineExecutionId MachineExecutionId { get; } = machineExecutionId;
        public ActionExecutionId ActionExecutionId { get; } = actionExecutionId;
        public CalamariExecutionId CalamariExecutionId { get; } = calamariExecutionId;
        /// <summary>
        /// Non-nullable here, while V2 holds a nullable phase, so a converted event always has a
        /// phase value.
        /// </summary>
        public CalamariExecutionPhase CalamariExecutionPhase { get; } = calamariExecutionPhase;
        public Instant Timestamp { get; } = timestamp;
        public string ActionId { get; } = actionId;
        public MachineId DeploymentTargetOnBehalfOf { get; } = deploymentTargetOnBehalfOf;
        public CommandContextDto ContextForNextCommand { get; } = contextForNextCommand;
        public ProcessState ProcessState { get; } = processState;
        public int ExitCode { get; } = exitCode;

        /// <summary>
        /// Marked as a data bus property, so these possibly large lists can travel outside the
        /// message body. A null argument becomes an empty list, so neither list is null right after
        /// construction, though the public setters can still replace them.
        /// </summary>
        [DataBusProperty]
        public List<ProcessOutput> ScriptOutput { get; set; } = scriptOutput ?? [];

        [DataBusProperty]
        public List<LogEventDto> TaskLogs { get; set; } = taskLogs ?? [];
    }
}
