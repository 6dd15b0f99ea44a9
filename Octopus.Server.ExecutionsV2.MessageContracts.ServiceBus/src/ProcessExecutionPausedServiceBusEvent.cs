/*
 * NServiceBus event raised when a process execution pauses. It carries the execution id and the
 * execution plan persistence details, both read-only after construction.
 */
using NServiceBus;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.ExecutionUpdated;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.Server.MessageContracts;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus
{
    [MessageContract]
    public class ProcessExecutionPausedServiceBusEvent(
        ProcessExecutionId processExecutionId,
        ExecutionPlanPersistenceDetailsDto executionPlanPersistenceDetailsDto)
        : IEvent, IHaveProcessExecutionId
    {
        public ProcessExecutionId ProcessExecutionId { get; } = processExecutionId;
        /// <summary>
        /// The same persistence details type that the completed event carries.
        /// </summary>
        public ExecutionPlanPersistenceDetailsDto ExecutionPlanPersistenceDetailsDto { get; } = executionPlanPersistenceDetailsDto;
    }
}
