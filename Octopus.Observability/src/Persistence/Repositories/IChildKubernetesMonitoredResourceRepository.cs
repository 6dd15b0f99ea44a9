/*
 * Reads, upserts and prunes child monitored resources under one application instance and resource
 * source.
 */
using Octopus.Observability.MessageContracts.Features.Kubernetes;
using Octopus.Observability.Models;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Octopus.Observability.Persistence.Repositories;

public interface IChildKubernetesMonitoredResourceRepository
{
    /// <summary>
    /// Get returns the resource as non-nullable, while TryGet returns null when it is absent.
    /// </summary>
    Task<ChildKubernetesMonitoredResource> Get(ApplicationInstanceId applicationInstanceId, ResourceSourceId resourceSourceId, KubernetesMonitoredResourceId kubernetesMonitoredResourceId, CancellationToken cancellationToken);
    Task<ChildKubernetesMonitoredResource?> TryGet(ApplicationInstanceId applicationInstanceId, ResourceSourceId resourceSourceId, KubernetesMonitoredResourceId kubernetesMonitoredResourceId, CancellationToken cancellationToken);
    Task UpsertImmediately(ChildResourceUpdate update, CancellationToken cancellationToken);
    /// <summary>
    /// Deletes the instance's resources for the source whose keys are not in resourceKeysToKeep,
    /// and reports the outcome as a PruneResult.
    /// </summary>
    Task<ChildKubernetesMonitoredResourceRepository.PruneResult> PruneOtherKubernetesMonitoredResources(ApplicationInstanceId applicationInstanceId,
        ResourceSourceId resourceSourceId, ICollection<ResourceKey> resourceKeysToKeep, CancellationToken cancellationToken);
}
