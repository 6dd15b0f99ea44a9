using NServiceBus;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.PackageAcquisition;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.StartPackageInstallation;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Diagnostics;
using Octopus.Server.MessageContracts.Features.Machines;
using Octopus.ServiceBus.Abstractions;
using Octopus.Tentacle.Contracts;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.Ssh;

/// <summary>
/// Command asking for a package to be installed on an SSH target; as an IAtMostOnceSideEffect it
/// must be delivered no more than once, so sending it again must not be used as a retry.
/// </summary>
public class StartSshPackageInstallationScriptSideEffect : IHaveStartPackageInstallationExecuteScriptCommandData, IHaveProcessExecutionId, IHaveStepExecutionId, ICanHaveMachineExecutionId, IAtMostOnceSideEffect, ICommand
{
    public StartSshPackageInstallationScriptSideEffect(
        ScriptExecutionId scriptExecutionId,
        ProcessExecutionId processExecutionId,
        StepExecutionId stepExecutionId,
        MachineExecutionId machineExecutionId,
        ActionExecutionId actionExecutionId,
        CalamariExecutionId calamariExecutionId,
        ExecutionsMachineDto machine,
        CalamariExecutionPhase? calamariExecutionPhase,
        ScriptCollection scripts,
        string isolationMutexName,
        IDeploymentPackageVersion deploymentPackageVersion,
        CompressionType compressionType,
        string packageFilename,
        ScriptIsolationLevel scriptIsolationLevel,
        CorrelationId taskLogCorrelationId,
        string actionId,
        MachineId deploymentTargetOnBehalfOf,
        PreviouslyAcquiredPackageVersion previouslyAcquiredPackage,
        StepwiseConfiguration progressUpdateConfiguration)
    {
        // The order of assignments does not matter; each property is set from its own argument
        // with no nulls replaced, unlike the two events.
        ScriptExecutionId = scriptExecutionId;
        ProcessExecutionId = processExecutionId;
        CalamariExecutionId = calamariExecutionId;
        ActionId = actionId;
        DeploymentTargetOnBehalfOf = deploymentTargetOnBehalfOf;
        PreviouslyAcquiredPackage = previouslyAcquiredPackage;
        StepExecutionId = stepExecutionId;
        MachineExecutionId = machineExecutionId;
        ActionExecutionId = actionExecutionId;

        Machine = machine;
        CalamariExecutionPhase = calamariExecutionPhase;
        Scripts = scripts;
        ScriptIsolationLevel = scriptIsolationLevel;
        // IsolationMutexName is kept with ScriptIsolationLevel so the script runs under the
        // isolation the caller chose.
        IsolationMutexName = isolationMutexName;
        DeploymentPackageVersion = deploymentPackageVersion;
        CompressionType = compressionType;
        PackageFilename = packageFilename;
        TaskLogCorrelationId = taskLogCorrelationId;
        ProgressUpdateConfiguration = progressUpdateConfiguration;
    }

    public ScriptExecutionId ScriptExecutionId { get; }
    public ProcessExecutionId ProcessExecutionId { get; }
    public CalamariExecutionId CalamariExecutionId { get; }

    // This field refers to the type of the Calamari step being executed
    // We are currently using it to identify the "V2 connected" steps, but newer style Calamari steps could also expose this so we can move off V2ExecutionSteps at some point
    public string ActionId { get; }

    // This is the machine in the context of an SSH Target when a HELM step is executed
    // This is typically a V2 SSH Target acting as a K8s agent
    // This deployment target will be the delegate target executing the HELM command
    public MachineId DeploymentTargetOnBehalfOf { get; }

    /// <summary>
    /// Describes a package version already acquired, passed along with DeploymentPackageVersion.
    /// </summary>
    public PreviouslyAcquiredPackageVersion PreviouslyAcquiredPackage { get; }
    public StepExecutionId StepExecutionId { get; }
    public MachineExecutionId MachineExecutionId { get; }
    public ActionExecutionId ActionExecutionId { get; }
    public ExecutionsMachineDto Machine { get; }
    public CalamariExecutionPhase? CalamariExecutionPhase { get; }
    public ScriptCollection Scripts { get; }
    public ScriptIsolationLevel ScriptIsolationLevel { get; }
    public string IsolationMutexName { get; }
    public IDeploymentPackageVersion DeploymentPackageVersion { get; }
    public CompressionType CompressionType { get; }
    public string PackageFilename { get; }
    public CorrelationId TaskLogCorrelationId { get; }
    /// <summary>
    /// Settings for how progress updates are reported while the installation runs.
    /// </summary>
    public StepwiseConfiguration ProgressUpdateConfiguration { get; }
}
