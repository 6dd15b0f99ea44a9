/*
 * Reads the resources applied to application instances and does bulk calculations over them.
 */
using System.Threading;
using System.Threading.Tasks;
using Octopus.Observability.MessageContracts.Features.Kubernetes;
using Octopus.Observability.Models;
using System.Collections.Generic;

namespace Octopus.Observability.Persistence.Repositories;

/// <summary>
/// Lookups by resource source and id return null when nothing matches, while the aggregate queries
/// take a batch of instance ids and return a dictionary keyed by instance.
/// </summary>
public interface IAppliedKubernetesMonitoredResourceRepository
{
    Task<IReadOnlyCollection<AppliedKubernetesMonitoredResource>> List(ApplicationInstanceId applicationInstanceId, CancellationToken cancellationToken);
    Task<PresentKubernetesMonitoredResource?> TryGetPresentResource(ApplicationInstanceId applicationInstanceId, ResourceSourceId resourceSourceId, KubernetesMonitoredResourceId resourceId, CancellationToken cancellationToken);
    Task<AppliedKubernetesMonitoredResource?> TryGet(ApplicationInstanceId applicationInstanceId, ResourceSourceId resourceSourceId, DesiredResourceId desiredResourceId, CancellationToken cancellationToken);
    /// <summary>
    /// Counts resources for each of the given instances in one call.
    /// </summary>
    Task<Dictionary<ApplicationInstanceId, int>> GetResourceCountPerApplicationInstance(ICollection<ApplicationInstanceId> applicationInstanceIds, CancellationToken cancellationToken);

    /// <summary>
    /// Each instance maps to the set of health codes found among its resources, with duplicates
    /// removed.
    /// </summary>
    Task<Dictionary<ApplicationInstanceId, HealthStatusCode[]>> GetDistinctHealthStatusesPerApplicationInstance(
        ICollection<ApplicationInstanceId> applicationInstanceIds, CancellationToken cancellationToken);
    /// <summary>
    /// Takes the desired resource ids grouped as present, missing and unknown for one resource
    /// source, and returns the applied resources whose stored type does not fit their group.
    /// </summary>
    Task<UnexpectedAppliedResource[]> EnsureResourcesAreExpectedTypes(ApplicationInstanceId applicationInstanceId, ResourceSourceId resourceSourceId,
        ICollection<DesiredResourceId> presentDesiredResourceIds,
        ICollection<DesiredResourceId> missingDesiredResourceIds, 
        ICollection<DesiredResourceId> unknownDesiredResourceIds,
        CancellationToken cancellationToken);
}
