/*
 * Describes the work of pulling a set of artifacts from a machine, together with the files to
 * fetch. CollectArtifactsSideEffect holds the execution identifiers, the worker, the command
 * context and a list of CollectedArtifactDto entries, each naming one artifact by name, path and
 * length. Both types only store what their constructors receive, with no copying or checks. As a
 * result, the list passed in is the very object that Artifacts returns.
 */
using System.Collections.Generic;
using NServiceBus;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.StartExecution;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.Server.MessageContracts.Diagnostics;
using Octopus.Server.MessageContracts.Features.Machines;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TentacleArtifactCollection;

/// <summary>
/// Unlike the start-script messages, ActionExecutionId and CalamariExecutionId are nullable here,
/// so consumers must handle either being absent.
/// </summary>
public class CollectArtifactsSideEffect : IMachineSideEffect
{
    public CollectArtifactsSideEffect(
        ScriptExecutionId scriptExecutionId,
        ProcessExecutionId processExecutionId,
        StepExecutionId stepExecutionId,
        MachineExecutionId machineExecutionId,
        ActionExecutionId? actionExecutionId,
        CalamariExecutionId? calamariExecutionId,
        MachineId machineId,
        CalamariExecutionPhase? calamariExecutionPhase,
        WorkerDto workerArguments,
        string actionId,
        MachineId deploymentTargetOnBehalfOf,
        CorrelationId taskLogCorrelationId,
        CommandContextDto commandContext,
        List<CollectedArtifactDto> artifacts)
    {
        ScriptExecutionId = scriptExecutionId;
        ProcessExecutionId = processExecutionId;
        StepExecutionId = stepExecutionId;
        MachineExecutionId = machineExecutionId;
        ActionExecutionId = actionExecutionId;
        CalamariExecutionId = calamariExecutionId;
        MachineId = machineId;
        CalamariExecutionPhase = calamariExecutionPhase;
        // The workerArguments parameter is stored as WorkerArguments, whereas the start-script
        // messages call the same type WorkerDto. Code mapping between the two must match by type,
        // not by name.
        WorkerArguments = workerArguments;
        ActionId = actionId;
        DeploymentTargetOnBehalfOf = deploymentTargetOnBehalfOf;
        TaskLogCorrelationId = taskLogCorrelationId;
        CommandContext = commandContext;
        Artifacts = artifacts;
    }

    public ScriptExecutionId ScriptExecutionId { get; }
    public ProcessExecutionId ProcessExecutionId { get; }
    public StepExecutionId StepExecutionId { get; }
    public MachineExecutionId MachineExecutionId { get; }
    public ActionExecutionId? ActionExecutionId { get; }
    public CalamariExecutionId? CalamariExecutionId { get; }
    public MachineId MachineId { get; }
    public CalamariExecutionPhase? CalamariExecutionPhase { get; }

    public WorkerDto WorkerArguments { get; }
    public string ActionId { get; }
    public MachineId DeploymentTargetOnBehalfOf { get; }
    public CorrelationId TaskLogCorrelationId { get; }
    public CommandContextDto CommandContext { get; }
    /// <summary>
    /// Exposed as a mutable List, so items can still be added or removed after construction even
    /// though the property has no setter.
    /// </summary>
    public List<CollectedArtifactDto> Artifacts { get; }
}

/// <summary>
/// Length is a long, so values beyond the int range fit. No sign check is made, and name or path
/// may be null.
/// </summary>
public class CollectedArtifactDto
{
    public CollectedArtifactDto(string name, string path, long length)
    {
        Name = name;
        Path = path;
        Length = length;
    }

    public string Name { get; }
    public string Path { get; }
    public long Length { get; }
}
