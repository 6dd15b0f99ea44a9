using System;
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

    /// <summary>
    /// As above; a null filter caches every row (the only form the parts use).
    /// </summary>
    public static IReadOnlyDocumentStore<TDocument, TKey> WithFullTableCache<TDocument, TKey>(this IReadOnlyDocumentStore<TDocument, TKey> store, string reason, Func<TDocument, bool>? filter)
        where TDocument : class, IId<TKey>
        => filter == null ? store : throw new NotSupportedException("A full-table cache of some rows is not kept here.");
}
