/*
 * Carries a failure report for artifact collection as a bus event. It holds the failing
 * execution's identifiers, a known error, the instant it happened, the task log entries to record
 * and an optional context for the next command. The constructor copies everything as given except
 * the log list, which it normalises.
 */
using System.Collections.Generic;
using NodaTime;
using NServiceBus;
using Octopus.Common.MessageContracts.ServiceBus;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.Machines;
using Octopus.ServiceBus.Abstractions;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TentacleArtifactCollection;

/// <summary>
/// Implements IEvent, so it is published to subscribers rather than sent to a single endpoint.
/// </summary>
[MessageContract]
public class ArtifactsCollectionFailedServiceBusEvent : IEvent, IEventWithTaskLogs, IHaveProcessExecutionId, IHaveStepExecutionId, ICanHaveMachineExecutionId, ICanHaveActionExecutionId
{
    /// <summary>
    /// ActionExecutionId, ActionId and the next-command context may be null here, while the other
    /// identifiers are required by type.
    /// </summary>
    public ArtifactsCollectionFailedServiceBusEvent(
        CalamariExecutionId calamariExecutionId,
        ScriptExecutionId scriptExecutionId,
        ProcessExecutionId processExecutionId,
        StepExecutionId stepExecutionId,
        MachineExecutionId machineExecutionId,
        ActionExecutionId? actionExecutionId,
        CalamariExecutionPhase? calamariExecutionPhase,
        KnownExecutionErrorDto error,
        Instant timestamp,
        string? actionId,
        MachineId deploymentTargetOnBehalfOf,
        List<LogEventDto>? taskLogs,
        CommandContextDto? contextForNextCommand)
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
        // A null taskLogs becomes an empty list through the collection expression, so a freshly
        // built event has a list to iterate. The public setter below can still replace it.
        TaskLogs = taskLogs ?? [];
        ContextForNextCommand = contextForNextCommand;
    }

    public CalamariExecutionId CalamariExecutionId { get; }
    public ScriptExecutionId ScriptExecutionId { get; }
    public ProcessExecutionId ProcessExecutionId { get; }
    public StepExecutionId StepExecutionId { get; }
    public MachineExecutionId MachineExecutionId { get; }
    public ActionExecutionId? ActionExecutionId { get; }

    public CalamariExecutionPhase? CalamariExecutionPhase { get; }
    public KnownExecutionErrorDto Error { get; }
    public Instant Timestamp { get; }
    public string? ActionId { get; }
    public MachineId DeploymentTargetOnBehalfOf { get; }

    /// <summary>
    /// Settable and marked DataBusProperty, unlike the other properties, so the log list can be
    /// assigned after construction.
    /// </summary>
    [DataBusProperty]
    public List<LogEventDto> TaskLogs { get; set; }

    public CommandContextDto? ContextForNextCommand { get; }
}
