/*
 * Defines the two concrete start-script messages for Tentacle and the abstract base that holds
 * their data. Both subclasses take the same eighteen arguments and forward them positionally to
 * StartScriptSideEffectBase, which stores each one in a property; they add no members of their
 * own. The only difference between them is that StartScriptAtMostOnceSideEffect also implements
 * IAtMostOnceSideEffect. Code that branches on that interface therefore treats the two differently
 * while reading identical data.
 */
using System;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.StartExecution;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.ScriptFileSpec;
using Octopus.Server.MessageContracts.Diagnostics;
using Octopus.Server.MessageContracts.Features.Machines;
using Octopus.ServiceBus.Abstractions;
using Octopus.Tentacle.Contracts;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.StartScript;

/// <summary>
/// Carries the same data as StartScriptSideEffect; the extra IAtMostOnceSideEffect marker is what
/// sets it apart. Keep the two constructors in step when adding a field.
/// </summary>
public class StartScriptAtMostOnceSideEffect : StartScriptSideEffectBase, IStartScriptOnTentacleSideEffect, IHaveStartExecuteScriptCommandData, IAtMostOnceSideEffect
{
    /// <summary>
    /// The subclass takes calamariExecutionPhase before workerDto, but the base takes workerDto
    /// first, so the forwarding call swaps them back. That swap is checked by type, but the
    /// neighbouring string arguments isolationMutexName and actionId are not, so reordering those
    /// would compile and mix the values.
    /// </summary>
    public StartScriptAtMostOnceSideEffect(
        ScriptExecutionId scriptExecutionId,
        ProcessExecutionId processExecutionId,
        StepExecutionId stepExecutionId,
        MachineExecutionId machineExecutionId,
        ActionExecutionId actionExecutionId,
        CalamariExecutionId calamariExecutionId,
        MachineId machineId,
        CalamariExecutionPhase? calamariExecutionPhase,
        WorkerDto workerDto,
        ScriptCollection scripts,
        ScriptIsolationLevel scriptIsolationLevel,
        string isolationMutexName,
        TimeSpan? isolationMutexTimeout,
        string[] bootstrapperArguments,
        ScriptFileWithContent[] scriptFiles,
        string actionId,
        MachineId deploymentTargetOnBehalfOf,
        CorrelationId taskLogCorrelationId)
        : base(
            scriptExecutionId, processExecutionId, stepExecutionId, machineExecutionId, actionExecutionId, calamariExecutionId, machineId, workerDto, calamariExecutionPhase,
            scripts, scriptIsolationLevel,
            isolationMutexName, isolationMutexTimeout, bootstrapperArguments, scriptFiles, actionId,
            deploymentTargetOnBehalfOf, taskLogCorrelationId)
    {
    }
}

/// <summary>
/// The plain variant without the at-most-once marker. Its forwarding call must match the base
/// parameter order exactly, just as the one above does.
/// </summary>
public class StartScriptSideEffect : StartScriptSideEffectBase, IStartScriptOnTentacleSideEffect, IHaveStartExecuteScriptCommandData
{
    public StartScriptSideEffect(
        ScriptExecutionId scriptExecutionId,
        ProcessExecutionId processExecutionId,
        StepExecutionId stepExecutionId,
        MachineExecutionId machineExecutionId,
        ActionExecutionId actionExecutionId,
        CalamariExecutionId calamariExecutionId,
        MachineId machineId,
        CalamariExecutionPhase? calamariExecutionPhase,
        WorkerDto workerDto,
        ScriptCollection scripts,
        ScriptIsolationLevel scriptIsolationLevel,
        string isolationMutexName,
        TimeSpan? isolationMutexTimeout,
        string[] bootstrapperArguments,
        ScriptFileWithContent[] scriptFiles,
        string actionId,
        MachineId deploymentTargetOnBehalfOf,
        CorrelationId taskLogCorrelationId)
        : base(
            scriptExecutionId, processExecutionId, stepExecutionId, machineExecutionId, actionExecutionId, calamariExecutionId, machineId, workerDto, calamariExecutionPhase,
            scripts, scriptIsolationLevel,
            isolationMutexName, isolationMutexTimeout, bootstrapperArguments, scriptFiles,
            actionId, deploymentTargetOnBehalfOf, taskLogCorrelationId)
    {
    }
}

/// <summary>
/// DebuggerDisplay makes the debugger show each instance by its Calamari phase, as the text Phase:
/// followed by the phase value.
/// </summary>
[System.Diagnostics.DebuggerDisplay("Phase: {" + nameof(CalamariExecutionPhase) + "}")]
public abstract class StartScriptSideEffectBase
{
    /// <summary>
    /// Protected, so only subclasses can build it. Every argument is stored unchanged with no
    /// checks, so a null scripts collection or an empty bootstrapper array reaches consumers
    /// exactly as passed.
    /// </summary>
    protected StartScriptSideEffectBase(
        ScriptExecutionId scriptExecutionId,
        ProcessExecutionId processExecutionId,
        StepExecutionId stepExecutionId,
        MachineExecutionId machineExecutionId,
        ActionExecutionId actionExecutionId,
        CalamariExecutionId calamariExecutionId,
        MachineId machineId,
        WorkerDto workerDto,
        CalamariExecutionPhase? calamariExecutionPhase,
        ScriptCollection scripts,
        ScriptIsolationLevel scriptIsolationLevel,
        string isolationMutexName,
        TimeSpan? isolationMutexTimeout,
        string[] bootstrapperArguments,
        ScriptFileWithContent[] scriptFiles,
        string actionId,
        MachineId deploymentTargetOnBehalfOf,
        CorrelationId taskLogCorrelationId)
    {
        ScriptExecutionId = scriptExecutionId;
        ProcessExecutionId = processExecutionId;
        CalamariExecutionId = calamariExecutionId;
        ActionId = actionId;
        DeploymentTargetOnBehalfOf = deploymentTargetOnBehalfOf;
        StepExecutionId = stepExecutionId;
        MachineExecutionId = machineExecutionId;
        ActionExecutionId = actionExecutionId;
        MachineId = machineId;
        CalamariExecutionPhase = calamariExecutionPhase;
        Scripts = scripts;
        ScriptIsolationLevel = scriptIsolationLevel;
        IsolationMutexName = isolationMutexName;
        IsolationMutexTimeout = isolationMutexTimeout;
        BootstrapperArguments = bootstrapperArguments;
        ScriptFiles = scriptFiles;
        WorkerDto = workerDto;
        TaskLogCorrelationId = taskLogCorrelationId;
    }

    public ScriptExecutionId ScriptExecutionId { get; }
    public ProcessExecutionId ProcessExecutionId { get; }
    public CalamariExecutionId CalamariExecutionId { get; }
    public string ActionId { get; }
    public MachineId DeploymentTargetOnBehalfOf { get; }
    public StepExecutionId StepExecutionId { get; }
    public MachineExecutionId MachineExecutionId { get; }
    public ActionExecutionId ActionExecutionId { get; }
    public MachineId MachineId { get; }
    public CalamariExecutionPhase? CalamariExecutionPhase { get; }
    public ScriptCollection Scripts { get; }
    public ScriptIsolationLevel ScriptIsolationLevel { get; }
    public string IsolationMutexName { get; }

    // Type is nullable to ensure backward compatibility. Rolling or blue-green upgrades may still have v1 servers that would never set this value.
    public TimeSpan? IsolationMutexTimeout { get; }

    public string[] BootstrapperArguments { get; }

    /// <summary>
    /// ScriptFiles is the only property here with a setter and the only one marked DataBusProperty.
    /// Unlike the get-only identifiers around it, it can be reassigned after construction.
    /// </summary>
    [DataBusProperty]
    public ScriptFileWithContent[] ScriptFiles { get; set; }

    public WorkerDto WorkerDto { get; }

    public CorrelationId TaskLogCorrelationId { get; }
}
