/*
 * Adds a removal that can tolerate a missing document by reading it first.
 */
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Persistence;
using Octopus.Data.Model;

namespace Octopus.Core.Extensions;

public static class DocumentStoreExtensions
{
    /// <summary>Removes the document; with <paramref name="ignoreMissing"/>, one already gone is no error.</summary>
    public static async Task Remove<TDocument, TKey>(this IDocumentStore<TDocument, TKey> store, TDocument document, CancellationToken cancellationToken, bool ignoreMissing)
        where TDocument : class, IId<TKey>
    {
        // The extra read runs only with ignoreMissing; otherwise a missing document gets whatever
        // store.Remove does with it.
        if (ignoreMissing && await store.GetOrNullAsync(document.Id, cancellationToken) == null)
            return;
        await store.Remove(document, cancellationToken);
    }
}
