/*
 * Adds removal of orphaned rows to the JSON patch repository.
 */
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Features.Kubernetes;

namespace Octopus.Observability.Persistence.Repositories;

public interface IDatabaseJsonPatchRepository : IJsonPatchRepository
{
    Task CleanupOrphans(CancellationToken cancellationToken);
}
