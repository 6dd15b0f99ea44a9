using Octopus.Data.Model;

namespace Octopus.Core.Persistence;

public static class PermissionCheckExtensions
{
    /// <summary>
    /// Leaves out of the results what the caller may not see instead of refusing the query; the reason
    /// says why. The stores here check no permissions on a query, so the store is returned as it is.
    /// </summary>
    public static IReadOnlyDocumentStore<TDocument, TKey> ApplyChecksToResultsOnly<TDocument, TKey>(this IReadOnlyDocumentStore<TDocument, TKey> store, string reason)
        where TDocument : class, IId<TKey>
        => store;
}
