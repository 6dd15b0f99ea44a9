/*
 * Carries the inputs of the side effect that starts a package installation script on a Tentacle.
 * These run from the process, step, machine, action, script and Calamari execution identifiers,
 * through the target machine and any machine acted for, the optional phase, the worker and the
 * scripts with their isolation settings, to the package version, compression, file name, any
 * earlier acquired package and the log correlation identifier. Every argument goes unchanged into
 * a get-only property, so an instance is fixed once built. The Kubernetes counterpart has
 * identical members, so any change here needs matching in that type if the two are to stay
 * interchangeable for shared code.
 */
using NServiceBus;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.StartExecution;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.Server.MessageContracts.Diagnostics;
using Octopus.Server.MessageContracts.Features.Machines;
using Octopus.Tentacle.Contracts;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.StartPackageInstallation;

public class StartPackageInstallationScriptSideEffect : IStartScriptOnTentacleSideEffect, IHaveStartPackageInstallationExecuteScriptCommandData
{
    /// <summary>
    /// Nearly every parameter is a distinct identifier type, which guards against mix-ups. The
    /// exceptions are the two MachineId parameters and the strings isolationMutexName,
    /// packageFilename and actionId, which positional callers can swap without a compile error.
    /// </summary>
    public StartPackageInstallationScriptSideEffect(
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
        string isolationMutexName,
        IDeploymentPackageVersion deploymentPackageVersion,
        CompressionType compressionType,
        string packageFilename,
        ScriptIsolationLevel scriptIsolationLevel,
        CorrelationId taskLogCorrelationId,
        string actionId,
        MachineId deploymentTargetOnBehalfOf,
        PreviouslyAcquiredPackageVersion previouslyAcquiredPackage)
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
        // A null phase is stored as null rather than replaced with a default, so consumers decide
        // what a missing phase means.
        CalamariExecutionPhase = calamariExecutionPhase;
        WorkerDto = workerDto;
        Scripts = scripts;
        IsolationMutexName = isolationMutexName;
        ScriptIsolationLevel = scriptIsolationLevel;
        DeploymentPackageVersion = deploymentPackageVersion;
        // No check links this value to DeploymentPackageVersion, and a null is stored unchanged.
        PreviouslyAcquiredPackage = previouslyAcquiredPackage;
        CompressionType = compressionType;
        PackageFilename = packageFilename;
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
    public WorkerDto WorkerDto { get; }
    public ScriptCollection Scripts { get; }
    public string IsolationMutexName { get; }
    public ScriptIsolationLevel ScriptIsolationLevel { get; }
    public IDeploymentPackageVersion DeploymentPackageVersion { get; }
    public PreviouslyAcquiredPackageVersion PreviouslyAcquiredPackage { get; }
    public CompressionType CompressionType { get; }
    public string PackageFilename { get; }
    public CorrelationId TaskLogCorrelationId { get; }
}
