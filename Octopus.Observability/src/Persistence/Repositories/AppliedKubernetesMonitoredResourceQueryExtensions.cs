using System.Linq;
using Octopus.Observability.Models;

namespace Octopus.Observability.Persistence.Repositories;

public static class AppliedKubernetesMonitoredResourceQueryExtensions
{
    const string JobKind = "Job";

    /// <summary>Leaves out the jobs the cluster no longer has: a job is removed once it completes, and reads as missing.</summary>
    public static IQueryable<AppliedKubernetesMonitoredResource> FilterMissingJobs(this IQueryable<AppliedKubernetesMonitoredResource> query)
        => query.Where(r => !(r is MissingKubernetesMonitoredResource && ((MissingKubernetesMonitoredResource)r).GroupVersionKind.Kind == JobKind));
}
