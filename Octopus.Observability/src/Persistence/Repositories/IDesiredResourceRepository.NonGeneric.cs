/*
 * Declares an asynchronous lookup of a single DesiredResource by its DesiredResourceId, with a
 * cancellation token from the caller.
 */
using System.Threading;
using System.Threading.Tasks;
using Octopus.Observability.MessageContracts.Features.Kubernetes;
using Octopus.Observability.Models;

namespace Octopus.Observability.Persistence.Repositories
{
    public interface IDesiredResourceRepository
    {
        Task<DesiredResource> Get(DesiredResourceId desiredResourceId, CancellationToken cancellationToken);
    }
}
