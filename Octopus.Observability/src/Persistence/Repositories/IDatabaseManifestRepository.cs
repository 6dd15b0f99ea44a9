/*
 * Adds removal of orphaned rows to the manifest repository.
 */
using Octopus.Core.Features.Kubernetes;
using System.Threading;
using System.Threading.Tasks;

namespace Octopus.Observability.Persistence.Repositories;

public interface IDatabaseManifestRepository : IManifestRepository
{
    Task CleanupOrphans(CancellationToken cancellationToken);
}
