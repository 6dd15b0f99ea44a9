/*
 * Loads and saves sagas by correlation id. Load may return null, and Update stores a saga with its
 * latest SagaResult.
 */
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Model;
using Octopus.Server.MessageContracts.Diagnostics;

namespace Octopus.Server.Sagas
{
    public interface ISagaRepository<TSaga>
    {
        Task<TSaga?> Load(CorrelationId correlationId, CancellationToken cancellationToken);

        Task Update(TSaga saga, SagaResult result, CancellationToken cancellationToken);
    }
}
