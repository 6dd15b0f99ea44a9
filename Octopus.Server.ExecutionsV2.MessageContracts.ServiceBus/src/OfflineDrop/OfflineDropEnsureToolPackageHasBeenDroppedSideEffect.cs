/*
 * Side-effect message record asking for a tool package to be dropped onto a deployment target for
 * one machine execution of a step. Alongside the execution ids it carries the package version,
 * execution directory, task-log correlation id and a mutex name.
 */
using Octopus.ServiceBus.Abstractions;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.StartPackageInstallation;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.Server.MessageContracts.Diagnostics;
using Octopus.Server.MessageContracts.Features.Machines;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.OfflineDrop;

/// <summary>
/// PlannedActionId, ExecutionDirectory and MutexName are plain strings, so this record checks
/// neither their format nor whether they are empty.
/// </summary>
public record OfflineDropEnsureToolPackageHasBeenDroppedSideEffect(
    OfflineDropOperationId OperationId,
    ProcessExecutionId ProcessExecutionId,
    StepExecutionId StepExecutionId,
    MachineExecutionId MachineExecutionId,
    string PlannedActionId,
    MachineId DeploymentTargetId,
    IDeploymentPackageVersion PackageVersion,
    string ExecutionDirectory,
    CorrelationId TaskLogCorrelationId,
    string MutexName
    )
    : ISideEffect, IHaveProcessExecutionId, IHaveStepExecutionId, ICanHaveMachineExecutionId;
