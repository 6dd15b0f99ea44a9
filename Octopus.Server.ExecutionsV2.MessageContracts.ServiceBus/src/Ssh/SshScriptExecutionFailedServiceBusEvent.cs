using System.Collections.Generic;
using NServiceBus;
using Octopus.Common.MessageContracts.ServiceBus;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.Machines;
using Octopus.ServiceBus.Abstractions;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.Ssh;

/// <summary>
/// Raised when an SSH script fails; carries the execution ids for the process, step, machine and
/// action so the failure can be routed to the right execution.
/// </summary>
[MessageContract]
public class SshScriptExecutionFailedServiceBusEvent : IEvent, IEventWithTaskLogs, IHaveProcessExecutionId, IHaveStepExecutionId, ICanHaveMachineExecutionId, ICanHaveActionExecutionId
{
    public SshScriptExecutionFailedServiceBusEvent(
        CalamariExecutionId calamariExecutionId,
        ScriptExecutionId scriptExecutionId,
        ProcessExecutionId processExecutionId,
        StepExecutionId stepExecutionId,
        MachineExecutionId machineExecutionId,
        ActionExecutionId actionExecutionId,
        CalamariExecutionPhase? calamariExecutionPhase,
        KnownExecutionErrorDto error,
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
        ActionId = actionId;
        DeploymentTargetOnBehalfOf = deploymentTargetOnBehalfOf;
        // A null log list becomes empty, so handlers reading TaskLogs through IEventWithTaskLogs
        // never see null.
        TaskLogs = taskLogs ?? [];
    }

    public CalamariExecutionId CalamariExecutionId { get; }
    public ScriptExecutionId ScriptExecutionId { get; }
    public ProcessExecutionId ProcessExecutionId { get; }
    public StepExecutionId StepExecutionId { get; }
    public MachineExecutionId MachineExecutionId { get; }
    public ActionExecutionId ActionExecutionId { get; }
    public CalamariExecutionPhase? CalamariExecutionPhase { get; }
    public KnownExecutionErrorDto Error { get; }

    // This field refers to the type of the Calamari step being executed
    // We are currently using it to identify the "V2 connected" steps, but newer style Calamari steps could also expose this so we can move off V2ExecutionSteps at some point
    public string ActionId { get; }

    // This is the machine in the context of an SSH Target when a HELM step is executed
    // This is typically a V2 SSH Target acting as a K8s agent
    // This deployment target will be the delegate target executing the HELM command
    public MachineId DeploymentTargetOnBehalfOf { get; }

    /// <summary>
    /// Logs go through the NServiceBus data bus rather than inline, keeping large log batches out
    /// of the message body; the setter lets the data bus restore the value on receipt.
    /// </summary>
    [DataBusProperty]
    public List<LogEventDto> TaskLogs { get; set; }
}
