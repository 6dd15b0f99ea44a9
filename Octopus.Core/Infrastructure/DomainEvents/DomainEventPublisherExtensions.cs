using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Octopus.Core.Infrastructure.DomainEvents;

public static class DomainEventPublisherExtensions
{
    /// <summary>Publishes each event as its own type, so that the handlers of that type take it.</summary>
    public static async Task PublishEach(this IDomainEventPublisher publisher, IEnumerable<DomainEvent> domainEvents, CancellationToken cancellationToken)
    {
        foreach (var domainEvent in domainEvents)
            await (Task)typeof(IDomainEventPublisher).GetMethod(nameof(IDomainEventPublisher.Publish))!
                .MakeGenericMethod(domainEvent.GetType()).Invoke(publisher, [domainEvent, cancellationToken])!;
    }
}
