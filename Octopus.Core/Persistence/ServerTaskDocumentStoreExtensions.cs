using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Model.ServerTasks;
using Octopus.Server.MessageContracts.Diagnostics;

namespace Octopus.Core.Persistence;

public static class ServerTaskDocumentStoreExtensions
{
    /// <summary>The server task with this correlation id, or null. Documents in memory take no row lock.</summary>
    public static Task<ServerTask?> GetOrNullWithLockAsync(this IDocumentStore<ServerTask, string> store, CorrelationId correlationId, CancellationToken cancellationToken)
        => Task.FromResult(store.Query().FirstOrDefault(t => t.GetCorrelationId() == correlationId));
}
