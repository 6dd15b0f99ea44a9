/*
 * Resolves feeds in bulk through the store's GetManyAsync and returns each one as a resource
 * holding only its id and name.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Model.Feeds;
using Octopus.Core.Persistence;
using Octopus.Server.Extensibility.Mediator;
using Octopus.Server.MessageContracts.Features.Feeds;

namespace Octopus.Core.Features.Feeds;

/// <summary>The feeds of the ids given that the document store holds.</summary>
public class GetFeedsByIdsRequestV1Handler(IReadOnlyDocumentStore<Feed, string> feeds) : IHandleRequest<GetFeedsByIdsRequestV1, GetFeedsByIdsResponseV1>
{
    public async Task<GetFeedsByIdsResponseV1> Handle(GetFeedsByIdsRequestV1 request, CancellationToken cancellationToken)
    {
        // The typed feed ids are unwrapped to strings because the store is keyed by string.
        var found = await feeds.GetManyAsync(request.Ids.Select(id => id.Value), cancellationToken);
        // Resources follow the order GetManyAsync yields.
        return new GetFeedsByIdsResponseV1(found.Select(f => new FeedResource { Id = f.Id, Name = f.Name }).ToArray());
    }
}
