/*
 * Deletes an application instance by id, along with the data that depends on it.
 */
using System.Threading;
using Octopus.Observability.MessageContracts.Features.Kubernetes;

namespace Octopus.Observability.Features.LiveStatus.Rules.WhenADeletionHappens
{
    public interface ICascadeDeleteApplicationInstances
    {
        Task DeleteInstanceWithId(ApplicationInstanceId id, CancellationToken cancellationToken);
    }
}
