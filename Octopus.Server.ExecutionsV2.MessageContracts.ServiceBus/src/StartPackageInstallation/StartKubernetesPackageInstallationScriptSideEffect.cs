/*
 * Carries what a side effect needs to start a package installation script on a Tentacle in its
 * Kubernetes form. It holds the identifiers from process execution down to script and Calamari
 * execution, the machine and the machine acted on behalf of, an optional Calamari phase, the
 * worker, the scripts with their isolation mutex name and level, and the package version,
 * compression type and file name. It also holds any previously acquired package and the task log
 * correlation identifier. The constructor copies each argument into a get-only property without
 * validation. Its members match StartPackageInstallationScriptSideEffect one for one, so the two
 * differ only by type.
 */
using NServiceBus;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.StartExecution;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.Server.MessageContracts.Diagnostics;
using Octopus.Server.MessageContracts.Features.Machines;
using Octopus.Tentacle.Contracts;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.StartPackageInstallation;

public class StartKubernetesPackageInstallationScriptSideEffect : IStartScriptOnTentacleSideEffect, IHaveStartPackageInstallationExecuteScriptCommandData
{
    /// <summary>
    /// The parameter order differs from the assignment order below, which is harmless because each
    /// line copies one argument. However, machineId and deploymentTargetOnBehalfOf share the
    /// MachineId type, so swapping them in a positional call compiles and records the wrong machine
    /// in each property.
    /// </summary>
    public StartKubernetesPackageInstallationScriptSideEffect(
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
        // The phase is nullable, so an instance may carry no phase at all. Readers must check
        // HasValue before using it.
        CalamariExecutionPhase = calamariExecutionPhase;
        WorkerDto = workerDto;
        Scripts = scripts;
        IsolationMutexName = isolationMutexName;
        ScriptIsolationLevel = scriptIsolationLevel;
        DeploymentPackageVersion = deploymentPackageVersion;
        // This value is kept as given, null included. Nothing here ties it to
        // deploymentPackageVersion or checks that the two refer to the same package.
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
