/*
 * Defines the service bus event contracts that report a script's lifecycle: started, status
 * checked, completed, completion failed and starting failed. Each event is an immutable bundle of
 * execution identifiers, a timestamp and, where relevant, process state and exit code. The bulky
 * payloads, task logs and script output, sit on the only settable properties, each flagged with
 * DataBusProperty. Constructors replace null lists with empty ones so readers can iterate without
 * null checks. The V2 started event packs output and logs into a nested record, and its FromV1
 * factory converts the obsolete V1 started event into that shape.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Newtonsoft.Json;
using NodaTime;
using Octopus.Common.MessageContracts.ServiceBus;
using Octopus.Diagnostics;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Diagnostics;
using Octopus.Server.MessageContracts.Features.Machines;
using Octopus.ServiceBus.Abstractions;
using Octopus.Tentacle.Contracts;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus
{

    /// <summary>
    /// Result of checking on a running script: the identifiers plus the ProcessState and ExitCode
    /// seen at that check, and any output gathered so far. DebuggerDisplay shows phase, state and
    /// exit code so instances can be told apart in the debugger. It keeps ScriptOutput and TaskLogs
    /// as two separate data bus properties, the same layout as the V1 started event.
    /// </summary>
    [Obsolete("Superseded by ScriptStatusCheckedServiceBusEventV2")]
    [DebuggerDisplay("Phase: {CalamariExecutionPhase}, State: {ProcessState}, ExitCode: {ExitCode}")]
    [MessageContract]
    public class ScriptStatusCheckedServiceBusEvent : IEventWithTaskLogs, IHaveProcessExecutionId, IHaveStepExecutionId, ICanHaveMachineExecutionId
    {
        public ScriptStatusCheckedServiceBusEvent(
            ScriptExecutionId scriptExecutionId,
            ProcessExecutionId processExecutionId,
            StepExecutionId stepExecutionId,
            MachineExecutionId machineExecutionId,
            ActionExecutionId? actionExecutionId,
            CalamariExecutionId calamariExecutionId,
            CalamariExecutionPhase calamariExecutionPhase,
            ProcessState processState,
            int exitCode,
            CorrelationId serverTaskCorrelationId,
            Instant timestamp,
            MachineId? machineId,
            List<ProcessOutput> scriptOutput,
            string actionId,
            MachineId deploymentTargetOnBehalfOf,
            CommandContextDto contextForNextCommand,
            List<LogEventDto> taskLogs)
        {
            // Assignments follow property order, not parameter order; ActionExecutionId is
            // parameter five but is set near the end. Check by name when adding a field.
            ScriptExecutionId = scriptExecutionId;
            ProcessExecutionId = processExecutionId;
            StepExecutionId = stepExecutionId;
            MachineExecutionId = machineExecutionId;
            CalamariExecutionId = calamariExecutionId;
            CalamariExecutionPhase = calamariExecutionPhase;
            ProcessState = processState;
            ExitCode = exitCode;
            ServerTaskCorrelationId = serverTaskCorrelationId;
            Timestamp = timestamp;
            MachineId = machineId;
            // A null list becomes an empty list, so a sender with no output yet can pass null and
            // readers still get a non-null ScriptOutput after construction.
            ScriptOutput = scriptOutput ?? new List<ProcessOutput>();
            ActionId = actionId;
            DeploymentTargetOnBehalfOf = deploymentTargetOnBehalfOf;
            ContextForNextCommand = contextForNextCommand;
            ActionExecutionId = actionExecutionId;
            // TaskLogs gets the same null-to-empty rule as ScriptOutput, so an event built with no
            // logs carries a zero-length list rather than null.
            TaskLogs = taskLogs ?? new List<LogEventDto>();
        }

        public ScriptExecutionId ScriptExecutionId { get; }
        public ProcessExecutionId ProcessExecutionId { get; }
        public StepExecutionId StepExecutionId { get; }
        public MachineExecutionId MachineExecutionId { get; }
        public ActionExecutionId? ActionExecutionId { get; }
        public CalamariExecutionId CalamariExecutionId { get; }
        public CalamariExecutionPhase CalamariExecutionPhase { get; }
        public ProcessState ProcessState { get; }
        public int ExitCode { get; }
        public CorrelationId ServerTaskCorrelationId { get; }
        public Instant Timestamp { get; }
        public MachineId? MachineId { get; }
        /// <summary>
        /// ScriptOutput and TaskLogs are the only settable members here, so the list reference can
        /// be replaced after construction while every identifier stays fixed.
        /// </summary>
        [DataBusProperty]
        public List<ProcessOutput> ScriptOutput { get; set; }
        public string ActionId { get; }
        public MachineId DeploymentTargetOnBehalfOf { get; }
        public CommandContextDto ContextForNextCommand { get; }
        [DataBusProperty]
        public List<LogEventDto> TaskLogs { get; set; }
    }

    /// <summary>
    /// Current started event. It differs from the V1 shape in three ways: ActionExecutionId is
    /// non-nullable, CalamariExecutionPhase may be null, and script output and task logs travel
    /// together in one OutputResponse. It also implements ICanHaveActionExecutionId, which the V1
    /// started event does not.
    /// </summary>
    [DebuggerDisplay("Phase: {CalamariExecutionPhase}, State: {ProcessState}, ExitCode: {ExitCode}")]
    [MessageContract]
    public class ScriptStartedServiceBusEventV2 : IEventWithTaskLogs,
        IHaveProcessExecutionId,
        IHaveStepExecutionId,
        ICanHaveMachineExecutionId,
        ICanHaveActionExecutionId
    {
        /// <summary>
        /// Transformer from the old V1 message
        /// </summary>
        public static ScriptStartedServiceBusEventV2 FromV1(ScriptStartedServiceBusEvent v1Event)
        {
            // Copies each V1 field straight across. V1's non-nullable phase widens to the nullable
            // parameter. ScriptOutput and TaskLogs are wrapped in a new OutputResponse that holds
            // the very same list instances, so changing a list through one event shows through the
            // other.
            return new ScriptStartedServiceBusEventV2(v1Event.ScriptExecutionId,
                    v1Event.ProcessExecutionId,
                    v1Event.StepExecutionId,
                    v1Event.MachineExecutionId,
                    v1Event.ActionExecutionId,
                    v1Event.CalamariExecutionId,
                    v1Event.CalamariExecutionPhase,
                    v1Event.Timestamp,
                    v1Event.MachineId,
                    v1Event.ActionId,
                    v1Event.DeploymentTargetOnBehalfOf,
                    v1Event.ContextForNextCommand,
                    v1Event.ProcessState,
                    v1Event.ExitCode,
                    new OutputResponse(v1Event.ScriptOutput, v1Event.TaskLogs))
                ;
        }

        /// <summary>
        /// Parameter order is identifiers, phase, timestamp, machine, action, context, state, exit
        /// code, then output. FromV1 depends on this positional order, so reordering parameters of
        /// the same type would silently swap values there.
        /// </summary>
        public ScriptStartedServiceBusEventV2(
            ScriptExecutionId scriptExecutionId,
            ProcessExecutionId processExecutionId,
            StepExecutionId stepExecutionId,
            MachineExecutionId machineExecutionId,
            ActionExecutionId actionExecutionId,
            CalamariExecutionId calamariExecutionId,
            CalamariExecutionPhase? calamariExecutionPhase,
            Instant timestamp,
            MachineId? machineId,
            string actionId,
            MachineId deploymentTargetOnBehalfOf,
            CommandContextDto contextForNextCommand,
            ProcessState processState,
            int exitCode,
            OutputResponse output)
        {
            ScriptExecutionId = scriptExecutionId;
            ProcessExecutionId = processExecutionId;
            StepExecutionId = stepExecutionId;
            MachineExecutionId = machineExecutionId;
            ActionExecutionId = actionExecutionId;
            Timestamp = timestamp;
            MachineId = machineId;
            CalamariExecutionId = calamariExecutionId;
            ActionId = actionId;
            DeploymentTargetOnBehalfOf = deploymentTargetOnBehalfOf;
            ContextForNextCommand = contextForNextCommand;
            ProcessState = processState;
            CalamariExecutionPhase = calamariExecutionPhase;
            ExitCode = exitCode;
            // A null output becomes a record with two empty lists, so Output, and TaskLogs read
            // through it, start out non-null.
            Output = output ?? new OutputResponse(new List<ProcessOutput>(), new List<LogEventDto>());
        }

        public ScriptExecutionId ScriptExecutionId { get; }
        public ProcessExecutionId ProcessExecutionId { get; }
        public StepExecutionId StepExecutionId { get; }

        public MachineExecutionId MachineExecutionId { get; }
        public ActionExecutionId ActionExecutionId { get; }
        public Instant Timestamp { get; }
        public MachineId? MachineId { get; }
        public CalamariExecutionId CalamariExecutionId { get; }
        public string ActionId { get; }
        public MachineId DeploymentTargetOnBehalfOf { get; }
        public CommandContextDto ContextForNextCommand { get; }
        public ProcessState ProcessState { get; }

        public CalamariExecutionPhase? CalamariExecutionPhase { get; }
        public int ExitCode { get; }

        /// <summary>
        /// Output is the single data bus property here, carrying both lists as one unit instead of
        /// the two separate properties used by the V1 events.
        /// </summary>
        [DataBusProperty]
        public OutputResponse Output { get; set; }

        /// <summary>
        /// TaskLogs is only a view of Output.TaskLogs, and JsonIgnore keeps it out of the JSON so
        /// the logs appear once, inside Output. Assigning a new Output changes what TaskLogs
        /// returns.
        /// </summary>
        [JsonIgnore]
        public List<LogEventDto> TaskLogs => Output.TaskLogs;

        /// <summary>
        /// Positional sealed record: its two lists are init-only properties, and equality compares
        /// the list references, not their contents.
        /// </summary>
        public sealed record OutputResponse(List<ProcessOutput> ScriptOutput, List<LogEventDto> TaskLogs);
    }

    /// <summary>
    /// Completion notice that carries identifiers, phase, timestamp and task logs only. It has no
    /// MachineId, ProcessState, ExitCode or script output, and its phase is non-nullable.
    /// </summary>
    [Obsolete("This message is only raised when handling the legacy CompleteScriptSideEffect")]
    [DebuggerDisplay("Phase: {CalamariExecutionPhase}")]
    [MessageContract]
    public class ScriptCompletedServiceBusEvent : IEventWithTaskLogs,
        IHaveProcessExecutionId,
        IHaveStepExecutionId,
        ICanHaveMachineExecutionId,
        ICanHaveActionExecutionId
    {
        public ScriptCompletedServiceBusEvent(
            ScriptExecutionId scriptExecutionId,
            ProcessExecutionId processExecutionId,
            StepExecutionId stepExecutionId,
            MachineExecutionId machineExecutionId,
            ActionExecutionId? actionExecutionId,
            CalamariExecutionId calamariExecutionId,
            CalamariExecutionPhase calamariExecutionPhase,
            Instant timestamp,
            string actionId,
            MachineId deploymentTargetOnBehalfOf,
            List<LogEventDto> taskLogs)
        {
            ScriptExecutionId = scriptExecutionId;
            ProcessExecutionId = processExecutionId;
            StepExecutionId = stepExecutionId;
            MachineExecutionId = machineExecutionId;
            ActionExecutionId = actionExecutionId;
            CalamariExecutionId = calamariExecutionId;
            CalamariExecutionPhase = calamariExecutionPhase;
            Timestamp = timestamp;
            ActionId = actionId;
            DeploymentTargetOnBehalfOf = deploymentTargetOnBehalfOf;
            // Null task logs become an empty list, so the single data bus property is non-null
            // after construction.
            TaskLogs = taskLogs ?? new List<LogEventDto>();
        }

        public ScriptExecutionId ScriptExecutionId { get; }
        public ProcessExecutionId ProcessExecutionId { get; }
        public StepExecutionId StepExecutionId { get; }
        public MachineExecutionId MachineExecutionId { get; }
        public ActionExecutionId? ActionExecutionId { get; }
        public CalamariExecutionId CalamariExecutionId { get; }
        public CalamariExecutionPhase CalamariExecutionPhase { get; }
        public Instant Timestamp { get; }
        public string ActionId { get; }
        public MachineId DeploymentTargetOnBehalfOf { get; }
        [DataBusProperty]
        public List<LogEventDto> TaskLogs { get; set; }
    }

    /// <summary>
    /// Failure report for completion that adds a KnownExecutionErrorDto. Here Error and
    /// CalamariExecutionPhase are non-nullable, unlike the nullable pair in
    /// ScriptStartingFailedServiceBusEvent.
    /// </summary>
    [Obsolete("This event is only raised when handling the legacy CompleteScriptSideEffect")]
    [MessageContract]
    public class ScriptCompletionFailedServiceBusEvent : IEventWithTaskLogs, IHaveProcessExecutionId, IHaveStepExecutionId, ICanHaveMachineExecutionId, ICanHaveActionExecutionId
    {
        /// <summary>
        /// Here CalamariExecutionId is the first parameter, unlike the started and status events,
        /// which lead with ScriptExecutionId. Positional callers must follow this order.
        /// </summary>
        public ScriptCompletionFailedServiceBusEvent(
            CalamariExecutionId calamariExecutionId,
            ScriptExecutionId scriptExecutionId,
            ProcessExecutionId processExecutionId,
            StepExecutionId stepExecutionId,
            MachineExecutionId machineExecutionId,
            ActionExecutionId? actionExecutionId,
            CalamariExecutionPhase calamariExecutionPhase,
            KnownExecutionErrorDto error,
            Instant timestamp,
            string actionId,
            MachineId deploymentTargetOnBehalfOf,
            List<LogEventDto> taskLogs)
        {
            CalamariExecutionId = calamariExecutionId;
            ScriptExecutionId = scriptExecutionId;
            ProcessExecutionId = processExecutionId;
            StepExecutionId = stepExecutionId;
            MachineExecutionId = machineExecutionId;
            ActionExecutionId = actionExecutionId;
            CalamariExecutionPhase = calamariExecutionPhase;
            Error = error;
            Timestamp = timestamp;
            ActionId = actionId;
            DeploymentTargetOnBehalfOf = deploymentTargetOnBehalfOf;
            // The same null-to-empty rule applies, so a failure reported without logs still has an
            // empty TaskLogs list.
            TaskLogs = taskLogs ?? new List<LogEventDto>();
        }

        public CalamariExecutionId CalamariExecutionId { get; }
        public ScriptExecutionId ScriptExecutionId { get; }
        public ProcessExecutionId ProcessExecutionId { get; }
        public StepExecutionId StepExecutionId { get; }
        public MachineExecutionId MachineExecutionId { get; }
        public ActionExecutionId? ActionExecutionId { get; }
        public CalamariExecutionPhase CalamariExecutionPhase { get; }
        public KnownExecutionErrorDto Error { get; }
        public Instant Timestamp { get; }
        public string ActionId { get; }
        public MachineId DeploymentTargetOnBehalfOf { get; }
        [DataBusProperty]
        public List<LogEventDto> TaskLogs { get; set; }
    }

    /// <summary>
    /// Older started event, still the input to ScriptStartedServiceBusEventV2.FromV1. Output and
    /// logs are two separate data bus lists, ActionExecutionId is nullable and the phase is
    /// required.
    /// </summary>
    [Obsolete("Superseded by ScriptStartedServiceBusEventV2")]
    [DebuggerDisplay("Phase: {CalamariExecutionPhase}, State: {ProcessState}, ExitCode: {ExitCode}")]
    [MessageContract]
    public class ScriptStartedServiceBusEvent : IEventWithTaskLogs, IHaveProcessExecutionId, IHaveStepExecutionId, ICanHaveMachineExecutionId
    {
        public ScriptStartedServiceBusEvent(
            ScriptExecutionId scriptExecutionId,
            ProcessExecutionId processExecutionId,
            StepExecutionId stepExecutionId,
            MachineExecutionId machineExecutionId,
            ActionExecutionId? actionExecutionId,
            CalamariExecutionId calamariExecutionId,
            CalamariExecutionPhase calamariExecutionPhase,
            Instant timestamp,
            MachineId? machineId,
            string actionId,
            MachineId deploymentTargetOnBehalfOf,
            CommandContextDto contextForNextCommand,
            ProcessState processState,
            int exitCode,
            List<ProcessOutput> scriptOutput,
            List<LogEventDto> taskLogs)
        {
            // Assignments are in a different order from the parameters; CalamariExecutionId and
            // CalamariExecutionPhase are set last. Compare by name, not position, when changing
            // fields.
            ScriptExecutionId = scriptExecutionId;
            ProcessExecutionId = processExecutionId;
            StepExecutionId = stepExecutionId;
            MachineExecutionId = machineExecutionId;
            ActionExecutionId = actionExecutionId;
            Timestamp = timestamp;
            MachineId = machineId;
            ActionId = actionId;
            DeploymentTargetOnBehalfOf = deploymentTargetOnBehalfOf;
            ContextForNextCommand = contextForNextCommand;
            ProcessState = processState;
            ExitCode = exitCode;
            // Both lists are defaulted, so FromV1 always receives non-null lists to put into
            // OutputResponse when the V1 event came through this constructor.
            ScriptOutput = scriptOutput ?? new List<ProcessOutput>();
            TaskLogs = taskLogs ?? new List<LogEventDto>();
            CalamariExecutionId = calamariExecutionId;
            CalamariExecutionPhase = calamariExecutionPhase;
        }

        public ScriptExecutionId ScriptExecutionId { get; }
        public ProcessExecutionId ProcessExecutionId { get; }
        public StepExecutionId StepExecutionId { get; }

        public MachineExecutionId MachineExecutionId { get; }
        public ActionExecutionId? ActionExecutionId { get; }
        public Instant Timestamp { get; }
        public MachineId? MachineId { get; }
        public CalamariExecutionId CalamariExecutionId { get; }
        public string ActionId { get; }
        public MachineId DeploymentTargetOnBehalfOf { get; }
        public CommandContextDto ContextForNextCommand { get; }
        public ProcessState ProcessState { get; }
        public CalamariExecutionPhase CalamariExecutionPhase { get; }
        public int ExitCode { get; }
        [DataBusProperty]
        public List<ProcessOutput> ScriptOutput { get; set; }
        [DataBusProperty]
        public List<LogEventDto> TaskLogs { get; set; }
    }

    /// <summary>
    /// Raised when a script fails to start. ActionExecutionId is required, while
    /// CalamariExecutionPhase, Error and taskLogs may each be null. A failure before a phase or
    /// known error exists can therefore still be reported.
    /// </summary>
    [MessageContract]
    public class ScriptStartingFailedServiceBusEvent : IEventWithTaskLogs,
        IHaveProcessExecutionId,
        IHaveStepExecutionId,
        ICanHaveMachineExecutionId,
        ICanHaveActionExecutionId
    {
        /// <summary>
        /// Parameter order matches ScriptCompletionFailedServiceBusEvent, with CalamariExecutionId
        /// first, so the two failure events can be built from the same argument list. The only
        /// difference is that nullable values are accepted here.
        /// </summary>
        public ScriptStartingFailedServiceBusEvent(CalamariExecutionId calamariExecutionId,
            ScriptExecutionId scriptExecutionId,
            ProcessExecutionId processExecutionId,
            StepExecutionId stepExecutionId,
            MachineExecutionId machineExecutionId,
            ActionExecutionId actionExecutionId,
            CalamariExecutionPhase? calamariExecutionPhase,
            KnownExecutionErrorDto? error,
            Instant timestamp,
            string actionId,
            MachineId deploymentTargetOnBehalfOf,
            List<LogEventDto>? taskLogs)
        {
            CalamariExecutionId = calamariExecutionId;
            ScriptExecutionId = scriptExecutionId;
            ProcessExecutionId = processExecutionId;
            StepExecutionId = stepExecutionId;
            MachineExecutionId = machineExecutionId;
            ActionExecutionId = actionExecutionId;
            CalamariExecutionPhase = calamariExecutionPhase;
            Error = error;
            Timestamp = timestamp;
            ActionId = actionId;
            DeploymentTargetOnBehalfOf = deploymentTargetOnBehalfOf;
            // The target-typed new creates an empty List<LogEventDto>, so a null taskLogs argument
            // still leaves TaskLogs non-null even though the parameter is declared nullable.
            TaskLogs = taskLogs ?? new();
        }

        public CalamariExecutionId CalamariExecutionId { get; }
        public ScriptExecutionId ScriptExecutionId { get; }
        public ProcessExecutionId ProcessExecutionId { get; }
        public StepExecutionId StepExecutionId { get; }
        public MachineExecutionId MachineExecutionId { get; }
        public ActionExecutionId ActionExecutionId { get; }
        public CalamariExecutionPhase? CalamariExecutionPhase { get; }
        /// <summary>
        /// Error keeps whatever was passed, including null. Readers must check it before use,
        /// unlike the non-nullable Error on the completion-failure event.
        /// </summary>
        public KnownExecutionErrorDto? Error { get; }
        public Instant Timestamp { get; }
        public string ActionId { get; }
        public MachineId DeploymentTargetOnBehalfOf { get; }
        /// <summary>
        /// TaskLogs is the only settable member and the only data bus payload here. This event has
        /// no ScriptOutput.
        /// </summary>
        [DataBusProperty] public List<LogEventDto> TaskLogs { get; set; }
    }
}
