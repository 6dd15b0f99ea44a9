/*
 * Immutable NServiceBus event record reporting that deleting a staging directory failed, carrying
 * the process and step execution ids and a KnownExecutionErrorDto describing the error.
 */
using NServiceBus;
using Octopus.Common.MessageContracts.ServiceBus;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.OfflineDrop;

public record OfflineDropDeleteStagingDirectoryFailedServiceBusEvent(ProcessExecutionId ProcessExecutionId, StepExecutionId StepExecutionId, KnownExecutionErrorDto Error)
    : IEvent, IHaveProcessExecutionId, IHaveStepExecutionId;
