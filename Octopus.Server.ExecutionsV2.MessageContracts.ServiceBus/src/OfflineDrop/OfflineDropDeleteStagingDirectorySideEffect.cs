/*
 * Side-effect message record asking for a staging directory on one machine to be deleted for a
 * given process and step execution; it implements ISideEffect, not NServiceBus IEvent.
 */
using Octopus.ServiceBus.Abstractions;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.Server.MessageContracts.Features.Machines;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.OfflineDrop;

public record OfflineDropDeleteStagingDirectorySideEffect(ProcessExecutionId ProcessExecutionId, StepExecutionId StepExecutionId, MachineId MachineId, string StagingDirectory)
    : ISideEffect, IHaveProcessExecutionId, IHaveStepExecutionId;
