/*
 * NServiceBus event record reporting a successful staging-directory deletion; unlike the failure
 * event it carries only the process and step execution ids, with no error.
 */
using NServiceBus;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.OfflineDrop;

public record OfflineDropDeleteStagingDirectorySucceededServiceBusEvent(ProcessExecutionId ProcessExecutionId, StepExecutionId StepExecutionId) : IEvent, IHaveProcessExecutionId, IHaveStepExecutionId;
