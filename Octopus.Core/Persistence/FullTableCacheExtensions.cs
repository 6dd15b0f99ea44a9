using Octopus.Data.Model;

namespace Octopus.Core.Persistence;

public static class FullTableCacheExtensions
{
    /// <summary>
    /// Reads the whole table once and queries it in memory; the reason says why the database can't
    /// be queried. The stores here are kept in memory already, so the store is its own cache.
    /// </summary>
    public static IReadOnlyDocumentStore<TDocument, TKey> WithFullTableCache<TDocument, TKey>(this IReadOnlyDocumentStore<TDocument, TKey> store, string reason)
        where TDocument : class, IId<TKey>
        => store;
}
