using System.Collections.Generic;
using Newtonsoft.Json;
using NServiceBus;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Diagnostics;
using Octopus.Server.MessageContracts.Features.Machines;
using Octopus.ServiceBus.Abstractions;
using Octopus.Tentacle.Contracts;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.Ssh;

/// <summary>
/// Raised as an SSH script makes progress; ExitCode and ProcessState together describe where the
/// script is, and Iteration tells successive updates apart.
/// </summary>
[MessageContract]
public class SshScriptExecutionProgressedServiceBusEvent : IEvent, IEventWithTaskLogs, IHaveProcessExecutionId, IHaveStepExecutionId, ICanHaveMachineExecutionId, ICanHaveActionExecutionId
{
    public SshScriptExecutionProgressedServiceBusEvent(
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
        int iteration,
        string actionId,
        MachineId deploymentTargetOnBehalfOf,
        OutputResponse output)
    {
        ScriptExecutionId = scriptExecutionId;
        ProcessExecutionId = processExecutionId;
        StepExecutionId = stepExecutionId;
        MachineExecutionId = machineExecutionId;
        ActionExecutionId = actionExecutionId;
        CalamariExecutionId = calamariExecutionId;
        CalamariExecutionPhase = calamariExecutionPhase;
        ProcessState = processState;
        ExitCode = exitCode;
        ServerTaskCorrelationId = serverTaskCorrelationId;
        Iteration = iteration;
        ActionId = actionId;
        DeploymentTargetOnBehalfOf = deploymentTargetOnBehalfOf;
        // A null output becomes two empty lists, so TaskLogs below can read Output.TaskLogs
        // without a null check.
        Output = output ?? new OutputResponse([], []);
    }

    public ScriptExecutionId ScriptExecutionId { get; }
    public ProcessExecutionId ProcessExecutionId { get; }
    public StepExecutionId StepExecutionId { get; }
    public MachineExecutionId MachineExecutionId { get; }
    public ActionExecutionId ActionExecutionId { get; }
    public CalamariExecutionId CalamariExecutionId { get; }
    public CalamariExecutionPhase? CalamariExecutionPhase { get; }
    public ProcessState ProcessState { get; }
    public int ExitCode { get; }
    public CorrelationId ServerTaskCorrelationId { get; }
    public int Iteration { get; }

    // This field refers to the type of the Calamari step being executed
    // We are currently using it to identify the "V2 connected" steps, but newer style Calamari steps could also expose this so we can move off V2ExecutionSteps at some point
    public string ActionId { get; }

    // This is the machine in the context of an SSH Target when a HELM step is executed
    // This is typically a V2 SSH Target acting as a K8s agent
    // This deployment target will be the delegate target executing the HELM command
    public MachineId DeploymentTargetOnBehalfOf { get; }

    /// <summary>
    /// Script output and logs together travel through the data bus; the setter lets the data bus
    /// fill the value back in on receipt.
    /// </summary>
    [DataBusProperty]
    public OutputResponse Output { get; set; }

    /// <summary>
    /// TaskLogs only reads what is inside Output, so it is left out of the JSON to avoid sending
    /// the logs twice.
    /// </summary>
    [JsonIgnore]
    public List<LogEventDto> TaskLogs => Output.TaskLogs;

    /// <summary>
    /// Script output and task logs are grouped so they move as one data bus payload.
    /// </summary>
    public sealed record OutputResponse(
        List<ProcessOutput> ScriptOutput,
        List<LogEventDto> TaskLogs);
}
