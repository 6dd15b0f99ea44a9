/*
 * The static type argument, not the event's runtime type, selects which handlers receive it.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Octopus.Core.Infrastructure.DomainEvents;

public interface IDomainEventPublisher
{
    Task Publish<TDomainEvent>(TDomainEvent domainEvent, CancellationToken cancellationToken) where TDomainEvent : DomainEvent;
}
