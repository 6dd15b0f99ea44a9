using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Features.Spaces.Events;
using Octopus.Core.Infrastructure.DomainEvents;
using Octopus.Core.Model.Spaces;
using Octopus.Core.Persistence;
using Octopus.Core.Persistence.Database;
using Octopus.Core.Tasks;
using Octopus.Server.Extensibility.HostServices.Diagnostics;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Core.Features.Spaces;

/// <summary>
/// Removes every document of the deleted space (whose SpaceId is the space's) from the core's document
/// store, then hands the space's deletion to the domain event handlers, which remove what the parts keep of it.
/// </summary>
public class CleanupDeletedSpace(InMemoryDocumentStorage documents, IDomainEventPublisher domainEventPublisher) : ICleanupDeletedSpace
{
    public async Task CleanupSpaceData(OctopusDbContext db, DeletedSpace deletedSpace, ITaskLog taskLog, CancellationToken cancellationToken)
    {
        var removed = 0;
        foreach (var table in documents.TablesOf(typeof(object)))
            foreach (var (id, document) in table)
                if (document.GetType().GetProperty(nameof(IMayHaveSpace.SpaceId))?.GetValue(document) is SpaceId spaceId && spaceId == deletedSpace.SpaceId && table.TryRemove(id, out _))
                    removed++;
        await taskLog.Information($"Deleted {removed} document(s) of Space {deletedSpace.SpaceId}.", cancellationToken);
        await domainEventPublisher.Publish(new SpaceDeletedDomainEvent(deletedSpace.SpaceId), cancellationToken);
    }
}
