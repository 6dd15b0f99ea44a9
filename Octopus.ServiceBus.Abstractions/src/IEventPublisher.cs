/*
 * Publishes an event with options. ExecutionsMessageContextEventPublisher implements it over a
 * pipeline context.
 */
using NServiceBus;

namespace Octopus.ServiceBus.Abstractions;

public interface IEventPublisher
{
    Task Publish(IEvent fact, PublishOptions options, CancellationToken cancellationToken);
}
