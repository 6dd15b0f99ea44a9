/*
 * NServiceBus event announcing that an execution plan was initialised; its single read-only
 * property holds the persistence details passed to the primary constructor.
 */
using NServiceBus;
using Octopus.Server.MessageContracts;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.ExecutionUpdated;

[MessageContract]
public class ExecutionPlanInitialisedServiceBusEvent(ExecutionPlanPersistenceDetailsDto executionPlanPersistenceDetailsDto) : IEvent
{
    public ExecutionPlanPersistenceDetailsDto ExecutionPlanPersistenceDetailsDto { get; } = executionPlanPersistenceDetailsDto;
}
