/*
 * Wraps a string-keyed LoadRequired in a completed task; cancellation is checked once, before the
 * load, which runs synchronously.
 */
using System.Threading;
using System.Threading.Tasks;
using Octopus.Data.Model;

namespace Octopus.Core.RelationalStorage;

public static class QueryExecutorExtensions
{
    public static Task<TDocument> LoadRequiredAsync<TDocument>(this IReadQueryExecutor executor, string id, CancellationToken cancellationToken)
        where TDocument : class, IId<string>
    {
        cancellationToken.ThrowIfCancellationRequested();
        return Task.FromResult(executor.LoadRequired<TDocument, string>(id));
    }
}
