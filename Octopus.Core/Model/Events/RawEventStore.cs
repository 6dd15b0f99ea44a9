/*
 * Writes a built event as an insert on the caller's transaction, with the builder's Details copied
 * over.
 */
using System.Linq;
using System.Threading;
using Octopus.Core.Persistence;
using Octopus.Core.RelationalStorage;
using Octopus.Time;

namespace Octopus.Core.Model.Events;

public class RawEventStore(IIdAllocator ids, IClock clock) : IRawEventStore
{
    public void Store(IRawWriteQueryExecutor transaction, EventBuilder eventBuilder)
    {
        // The id is allocated by blocking on the asynchronous allocator, and the allocation cannot
        // be cancelled.
        var id = ids.AllocateIdAsync<Event, string>(CancellationToken.None).GetAwaiter().GetResult();
        transaction.Insert(new Event(id, eventBuilder.Category, eventBuilder.SpaceId, eventBuilder.Message, clock.GetUtcTime(),
            eventBuilder.References.ToList(), eventBuilder.RelatedDocumentIds.ToList()) { Details = eventBuilder.Details });
    }
}
