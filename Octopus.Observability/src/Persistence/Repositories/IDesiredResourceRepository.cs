/*
 * Generic store for desired resources of one kind, usually scoped to a single application
 * instance.
 */
using System.Threading;
using System.Threading.Tasks;
using Octopus.Observability.Models;
using System.Collections.Generic;
using Octopus.Observability.MessageContracts.Features.Kubernetes;
using Octopus.Server.MessageContracts.Features.Kubernetes.KubernetesTinyTypes;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Observability.Persistence.Repositories;

/// <summary>
/// T is limited to DesiredResource types, so each subtype gets its own typed repository.
/// </summary>
public interface IDesiredResourceRepository<T> where T : DesiredResource
{
    Task<IReadOnlyCollection<T>> List(ApplicationInstanceId applicationInstanceId, CancellationToken cancellationToken);
    /// <summary>
    /// Get returns the resource as non-nullable, while TryGet returns null when no resource
    /// matches.
    /// </summary>
    Task<T> Get(ApplicationInstanceId applicationInstanceId, DesiredResourceId desiredResourceId, CancellationToken cancellationToken);
    /// <summary>
    /// Looks up a resource by its Kubernetes identity (name, namespace and group-version-kind)
    /// within one instance and source.
    /// </summary>
    Task<T?> TryGet(KubernetesResourceName name, KubernetesNamespace @namespace, GroupVersionKind groupVersionKind, ApplicationInstanceId applicationInstanceId, ResourceSourceId resourceSourceId, CancellationToken cancellationToken);
    Task<ICollection<T>> GetMany(ApplicationInstanceId applicationInstanceId, IEnumerable<DesiredResourceId> desiredResourceIds, CancellationToken cancellationToken);
    Task<ICollection<T>> GetForResourceSource(ApplicationInstanceId applicationInstanceId, ResourceSourceId resourceSourceId, CancellationToken cancellationToken);
    /// <summary>
    /// Covers every application instance in the space, not just one.
    /// </summary>
    Task<ICollection<T>> GetAllInSpaceForResourceSource(SpaceId spaceId, ResourceSourceId resourceSourceId, CancellationToken cancellationToken);
    /// <summary>
    /// Returns how many rows were deleted, which can be fewer than the number of ids passed in.
    /// </summary>
    Task<int> DeleteImmediately(ApplicationInstanceId applicationInstanceId, ICollection<DesiredResourceId> idsToDelete, CancellationToken cancellationToken);
}
