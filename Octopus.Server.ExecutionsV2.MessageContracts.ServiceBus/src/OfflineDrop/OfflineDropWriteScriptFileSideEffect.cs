/*
 * Side-effect record for writing a script file in an offline drop operation. It links the
 * operation, the process, step and machine executions, the planned action and the deployment
 * target to the script content and file name.
 */
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.ScriptFileSpec;
using Octopus.Server.MessageContracts.Features.Machines;
using Octopus.ServiceBus.Abstractions;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.OfflineDrop;

public record OfflineDropWriteScriptFileSideEffect(OfflineDropOperationId OperationId, ProcessExecutionId ProcessExecutionId, StepExecutionId StepExecutionId,
        MachineExecutionId MachineExecutionId, string PlannedActionId, MachineId DeploymentTargetId, ScriptFileWithContent ScriptFile, string FileName) : ISideEffect, IHaveProcessExecutionId,
    IHaveStepExecutionId, ICanHaveMachineExecutionId;
