using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.Server.MessageContracts.Diagnostics;
using Octopus.Server.MessageContracts.Features.Machines;
using Octopus.ServiceBus.Abstractions;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.OfflineDrop;

/// <summary>
/// Side effect message that instructs the Server to write the command files for an offline drop.
/// </summary>
public record OfflineDropWriteCommandFilesSideEffect(
    OfflineDropOperationId OperationId,
    string ExecuteCalamariId,
    string ActionName,
    ProcessExecutionId ProcessExecutionId,
    StepExecutionId StepExecutionId,
    MachineExecutionId MachineExecutionId,
    string PlannedActionId,
    MachineId DeploymentTargetId,
    CorrelationId TaskLogCorrelationId,
    OfflineDropCommandFileDto ExecutionPowershellFile,
    string ExecutionDirectory,
    string MachineProjectId,
    string ResourceDirectory,
    List<OfflineDropCommandFileDto> CommandFiles,
    string ExecutionPowershellStatement,
    string MutexName) : ISideEffect, IHaveProcessExecutionId, IHaveStepExecutionId, ICanHaveMachineExecutionId;
