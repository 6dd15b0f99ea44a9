/*
 * Reports the outcome of one script status check as an NServiceBus event. It carries execution
 * IDs, phase, process state, exit code, correlation ID, time and target machines, plus the script
 * output and task logs bundled in one OutputResponse. Only Output is settable, and it travels on
 * the data bus, so both lists move together out of band. TaskLogs is a view onto Output rather
 * than a stored value, and FromV1 lets a handler turn a V1 event into this shape.
 */
using System.Diagnostics;
using Newtonsoft.Json;
using NodaTime;
using NServiceBus;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Diagnostics;
using Octopus.Server.MessageContracts.Features.Machines;
using Octopus.ServiceBus.Abstractions;
using Octopus.Tentacle.Contracts;
using System.Collections.Generic;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus
{
    /// <summary>
    /// Shows in the debugger the three values that tell how far the script got and how it ended.
    /// </summary>
    [MessageContract]
    [DebuggerDisplay("Phase: {CalamariExecutionPhase}, State: {ProcessState}, ExitCode: {ExitCode}")]
    public class ScriptStatusCheckedServiceBusEventV2(
        ScriptExecutionId scriptExecutionId,
        ProcessExecutionId processExecutionId,
        StepExecutionId stepExecutionId,
        MachineExecutionId machineExecutionId,
        ActionExecutionId actionExecutionId,
        CalamariExecutionId calamariExecutionId,
        CalamariExecutionPhase? calamariExecutionPhase,
        ProcessState processState,
        int exitCode,
        CorrelationId serverTaskCorrelationId,
        Instant timestamp,
        MachineId machineId,
        string? actionId,
        MachineId deploymentTargetOnBehalfOf,
        CommandContextDto? contextForNextCommand,
        ScriptStatusCheckedServiceBusEventV2.OutputResponse output)
        : IEvent, IEventWithTaskLogs, IHaveProcessExecutionId, IHaveStepExecutionId, ICanHaveMachineExecutionId, ICanHaveActionExecutionId
    {
        public ScriptExecutionId ScriptExecutionId { get; } = scriptExecutionId;
        public ProcessExecutionId ProcessExecutionId { get; } = processExecutionId;
        public StepExecutionId StepExecutionId { get; } = stepExecutionId;
        public MachineExecutionId MachineExecutionId { get; } = machineExecutionId;

        public ActionExecutionId ActionExecutionId { get; } = actionExecutionId;
        public CalamariExecutionId CalamariExecutionId { get; } = calamariExecutionId;
        public CalamariExecutionPhase? CalamariExecutionPhase { get; } = calamariExecutionPhase;

        public ProcessState ProcessState { get; } = processState;

        public int ExitCode { get; } = exitCode;
        public CorrelationId ServerTaskCorrelationId { get; } = serverTaskCorrelationId;

        public Instant Timestamp { get; } = timestamp;

        public MachineId MachineId { get; } = machineId;

        public string? ActionId { get; } = actionId;

        public MachineId DeploymentTargetOnBehalfOf { get; } = deploymentTargetOnBehalfOf;
        public CommandContextDto? ContextForNextCommand { get; } = contextForNextCommand;

        /// <summary>
        /// A null output, which a caller ignoring nullability could pass, becomes an OutputResponse
        /// with two empty lists. That leaves Output.ScriptOutput and Output.TaskLogs non-null right
        /// after construction.
        /// </summary>
        [DataBusProperty]
        public OutputResponse Output { get; set; } = output ?? new OutputResponse([], []);

        /// <summary>
        /// Returns Output's own list, not a copy, so adding to TaskLogs changes Output. It is left
        /// out of JSON so the logs are not written a second time beside Output.
        /// </summary>
        [JsonIgnore]
        public List<LogEventDto> TaskLogs => Output.TaskLogs;

        /// <summary>
        /// Passes each V1 value into the matching constructor slot in the same order, and wraps
        /// V1's ScriptOutput and TaskLogs into one OutputResponse.
        /// </summary>
        public static ScriptStatusCheckedServiceBusEventV2 FromV1(ScriptStatusCheckedServiceBusEvent v1Event)
            => new(v1Event.ScriptExecutionId,
                v1Event.ProcessExecutionId,
                v1Event.StepExecutionId,
                v1Event.MachineExecutionId,
                v1Event.ActionExecutionId,
                v1Event.CalamariExecutionId,
                v1Event.CalamariExecutionPhase,
                v1Event.ProcessState,
                v1Event.ExitCode,
                v1Event.ServerTaskCorrelationId,
                v1Event.Timestamp,
                v1Event.MachineId,
                v1Event.ActionId,
                v1Event.DeploymentTargetOnBehalfOf,
                v1Event.ContextForNextCommand,
                new OutputResponse(v1Event.ScriptOutput, v1Event.TaskLogs));


        /// <summary>
        /// Groups the script's process output with the task logs so both travel as one data-bus
        /// payload.
        /// </summary>
        public sealed record OutputResponse(List<ProcessOutput> ScriptOutput, List<LogEventDto> TaskLogs);
    }
}
