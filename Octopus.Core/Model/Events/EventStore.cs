/*
 * Turns a built event into a stored Event. It first allocates an id from the document store, then
 * adds the event stamped with the clock's current UTC time.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Persistence;
using Octopus.Time;

namespace Octopus.Core.Model.Events;

/// <summary>Writes each built event to the audit log, stamped with the time it is stored.</summary>
public class EventStore : IEventStore
{
    readonly IDocumentStore<Event, string> events;
    readonly IClock clock;

    public EventStore(IDocumentStore<Event, string> events, IClock clock)
    {
        this.events = events;
        this.clock = clock;
    }

    public async Task StoreAsync(EventBuilder eventBuilder, CancellationToken cancellationToken)
    {
        // The id must exist before the Event is constructed, so allocation is awaited first.
        var id = await events.AllocateId(cancellationToken);
        await events.Add(new Event(id, eventBuilder.Category, eventBuilder.SpaceId, eventBuilder.Message, clock.GetUtcTime(),
            eventBuilder.References.ToList(), eventBuilder.RelatedDocumentIds.ToList()), cancellationToken);
    }

    /// <summary>
    /// This blocks the calling thread until the asynchronous store finishes, and it cannot be
    /// cancelled.
    /// </summary>
    public void Store(EventBuilder eventBuilder) => StoreAsync(eventBuilder, CancellationToken.None).GetAwaiter().GetResult();
}
