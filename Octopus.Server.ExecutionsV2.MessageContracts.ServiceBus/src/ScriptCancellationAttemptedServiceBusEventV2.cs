/*
 * NServiceBus event raised after an attempt to cancel a script. It has the same ids, phase,
 * timestamp, target, command context, process state and exit code as the obsolete first version,
 * but bundles script output and task logs into one OutputResponse record. FromV1 maps an old event
 * field by field into this shape, and TaskLogs reads through to the record so the
 * IEventWithTaskLogs contract is still met. Unlike V1, it also implements
 * ICanHaveActionExecutionId and allows a null phase.
 */
using Newtonsoft.Json;
using NodaTime;
using NServiceBus;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.Machines;
using Octopus.ServiceBus.Abstractions;
using Octopus.Tentacle.Contracts;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus;

[MessageContract]
public class ScriptCancellationAttemptedServiceBusEventV2(
    ScriptExecutionId scriptExecutionId,
    ProcessExecutionId processExecutionId,
    StepExecutionId stepExecutionId,
    MachineExecutionId machineExecutionId,
    ActionExecutionId actionExecutionId,
    CalamariExecutionId calamariExecutionId,
    CalamariExecutionPhase? calamariExecutionPhase,
    Instant timestamp,
    string actionId,
    MachineId deploymentTargetOnBehalfOf,
    CommandContextDto contextForNextCommand,
    ProcessState processState,
    int exitCode,
    ScriptCancellationAttemptedServiceBusEventV2.OutputResponse output
)
    : IEvent, IEventWithTaskLogs, IHaveProcessExecutionId, IHaveStepExecutionId, ICanHaveMachineExecutionId, ICanHaveActionExecutionId
{
    public ScriptExecutionId ScriptExecutionId { get; } = scriptExecutionId;
    public ProcessExecutionId ProcessExecutionId { get; } = processExecutionId;
    public StepExecutionId StepExecutionId { get; } = stepExecutionId;
    public MachineExecutionId MachineExecutionId { get; } = machineExecutionId;
    public ActionExecutionId ActionExecutionId { get; } = actionExecutionId;
    public CalamariExecutionId CalamariExecutionId { get; } = calamariExecutionId;
    public CalamariExecutionPhase? CalamariExecutionPhase { get; } = calamariExecutionPhase;
    public Instant Timestamp { get; } = timestamp;

    public string ActionId { get; } = actionId;
    public MachineId DeploymentTargetOnBehalfOf { get; } = deploymentTargetOnBehalfOf;
    public CommandContextDto ContextForNextCommand { get; } = contextForNextCommand;
    public ProcessState ProcessState { get; } = processState;
    public int ExitCode { get; } = exitCode;

    /// <summary>
    /// The whole output record is a single data bus property. A null argument becomes an
    /// OutputResponse with two empty lists, so Output is not null after construction.
    /// </summary>
    [DataBusProperty]
    public OutputResponse Output { get; set; } = output ?? new OutputResponse([], []);

    /// <summary>
    /// Excluded from JSON so the logs are serialized once, inside Output, and not again at top
    /// level.
    /// </summary>
    [JsonIgnore]
    public List<LogEventDto> TaskLogs => Output.TaskLogs;

    /// <summary>
    /// The V1 phase converts implicitly to the nullable type. V1's two lists are wrapped as given
    /// into a new OutputResponse, so the new event shares those list instances rather than copying
    /// them.
    /// </summary>
    public static ScriptCancellationAttemptedServiceBusEventV2 FromV1(ScriptCancellationAttemptedServiceBusEvent v1Event)
        => new(
            v1Event.ScriptExecutionId,
            v1Event.ProcessExecutionId,
            v1Event.StepExecutionId,
            v1Event.MachineExecutionId,
            v1Event.ActionExecutionId,
            v1Event.CalamariExecutionId,
            v1Event.CalamariExecutionPhase,
            v1Event.Timestamp,
            v1Event.ActionId,
            v1Event.DeploymentTargetOnBehalfOf,
            v1Event.ContextForNextCommand,
            v1Event.ProcessState,
            v1Event.ExitCode,
            new OutputResponse(v1Event.ScriptOutput, v1Event.TaskLogs)
        );


    /// <summary>
    /// As a positional record, two instances compare equal only when both of their list references
    /// match, since List uses reference equality.
    /// </summary>
    public sealed record OutputResponse(List<ProcessOutput> ScriptOutput, List<LogEventDto> TaskLogs);
}
