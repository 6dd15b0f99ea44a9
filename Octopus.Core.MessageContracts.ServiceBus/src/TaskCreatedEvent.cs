/*
 * Event announcing that a task was created, identified only by its correlation id.
 */
using NServiceBus;
using Octopus.Server.MessageContracts.Diagnostics;

namespace Octopus.Core.MessageContracts.ServiceBus
{
    public record TaskCreatedEvent(CorrelationId CorrelationId) : IEvent; 
}
