/*
 * Publishes a domain event by resolving every handler registered for the event's static type from
 * a fresh child scope, then awaiting each handler in turn.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Autofac;

namespace Octopus.Core.Infrastructure.DomainEvents;

/// <summary>Hands a domain event to every handler of its type, one after another.</summary>
public class DomainEventPublisher : IDomainEventPublisher
{
    readonly ILifetimeScope scope;

    public DomainEventPublisher(ILifetimeScope scope)
    {
        this.scope = scope;
    }

    public async Task Publish<TDomainEvent>(TDomainEvent domainEvent, CancellationToken cancellationToken) where TDomainEvent : DomainEvent
    {
        // The child scope is disposed after the last handler, so services resolved for the
        // handlers last one publish; a handler that throws stops those after it.
        await using var handlerScope = scope.BeginLifetimeScope();
        // With no handler registered, the sequence is empty and the publish does nothing.
        foreach (var handler in handlerScope.Resolve<IEnumerable<IHandleDomainEvent<TDomainEvent>>>())
            await handler.Handle(domainEvent, cancellationToken);
    }
}
