/*
 * Implemented once per handled event type; the publisher resolves every implementation and awaits
 * Handle on each.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Octopus.Core.Infrastructure.DomainEvents;

public interface IHandleDomainEvent<in TDomainEvent> where TDomainEvent : DomainEvent
{
    Task Handle(TDomainEvent domainEvent, CancellationToken cancellationToken);
}
