using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Data.Model;

namespace Octopus.Core.Persistence;

/// <summary>Reads of a document store that run with query options: within their space partition.</summary>
public static class QueryOptionsDocumentStoreExtensions
{
    public static Task<IReadOnlyList<TDocument>> GetManyAsync<TDocument, TKey>(this IReadOnlyDocumentStore<TDocument, TKey> store, IEnumerable<TKey> ids, IQueryOptions options, CancellationToken cancellationToken)
        where TDocument : class, IId<TKey>
        => store.ForSpace(options.SpacePartitions.SpaceId).GetManyAsync(ids, cancellationToken);

    public static IQueryable<TDocument> Query<TDocument, TKey>(this IReadOnlyDocumentStore<TDocument, TKey> store, IQueryOptions options)
        where TDocument : class, IId<TKey>
        => store.ForSpace(options.SpacePartitions.SpaceId).Query();
}
