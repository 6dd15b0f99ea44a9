/*
 * Computes a live status for one application instance and caches it in memory for one minute.
 * GetApplicationInstanceStatus first checks the cache, whose key combines the instance id with
 * whether sync status is folded into the result. On a miss, GetApplicationResourceStatuses gathers
 * distinct health and sync codes and the latest update time. These come from the instance's
 * monitored Kubernetes resources and from ArgoCD applications whose sources match the instance's
 * project, environment and tenant. LiveStatusReducer and SyncStatusReducer then reduce those sets.
 * Remove evicts both key variants so the next read recomputes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Caching.Memory;
using NodaTime;
using NodaTime.Extensions;
using Octopus.Core.Extensions;
using Octopus.Core.Features.Kubernetes.ArgoCD;
using Octopus.Core.Infrastructure.Logging;
using Octopus.Core.Model.Kubernetes.ArgoCD;
using Octopus.Core.Persistence;
using Octopus.CoreUtilities.Extensions;
using Octopus.Observability.Features.LiveStatus;
using Octopus.Observability.Features.LiveStatus.ArgoCD;
using Octopus.Observability.MessageContracts.Features.Kubernetes;
using Octopus.Observability.Models;
using Octopus.Observability.Persistence;
using Octopus.Observability.Persistence.Repositories;
using Octopus.Server.MessageContracts.Features.Kubernetes.ArgoCD;
using Octopus.Time;
using IClock = Octopus.Time.IClock;

namespace Octopus.Observability.Features.Caching;

public class ApplicationInstanceStatusCache
{
    /// <summary>
    /// Serves as both the cache key prefix and the cache name in every log message.
    /// </summary>
    private const string CacheName = nameof(ApplicationInstanceStatusCache);

    /// <summary>
    /// Absolute rather than sliding expiry, so a cached status can be up to a minute stale unless
    /// Remove is called after the underlying data changes.
    /// </summary>
    private static readonly TimeSpan CacheItemExpiryDuration = TimeSpan.FromMinutes(1);

    /// <summary>
    /// Raw inputs to the reducers; LastUpdated is null when the instance does not exist or when
    /// neither resources nor matching ArgoCD apps carry a timestamp.
    /// </summary>
    public record ApplicationResourceStatuses(
        ApplicationInstanceDeploymentStatus DeploymentStatus,
        IReadOnlySet<HealthStatusCode> ResourceHealthStatuses,
        IReadOnlySet<SyncStatusCode> ResourceSyncStatuses,
        Instant? LastUpdated);

    private readonly IReadOnlyDocumentStore<ArgoCDApplicationSourceGitState, ArgoCDApplicationSourceGitStateId> argoCdApplicationSourceGitStateDocumentStore;
    private readonly VerifyArgoCDApplicationHealthFeatureToggle verifyArgoCDApplicationHealthFeatureToggle;
    /// <summary>
    /// The only state shared between calls; entries are written by GetApplicationInstanceStatus and
    /// evicted by Remove or by expiry.
    /// </summary>
    private readonly IMemoryCache cache;
    private readonly ObservabilityDbContext dbContext;
    private readonly IClock clock;
    private readonly Serilog.ILogger logger;
    private readonly IReadOnlyDocumentStore<ArgoCDApplication, ArgoCDApplicationId> argoCDApplicationDocumentStore;
    private readonly FilterCompletedJobsFromLiveStatusFeatureToggle filterCompletedJobsToggle;
    private readonly HideLiveStatusWithNoResourcesFeatureToggle hideLiveStatusWithNoResourcesFeatureToggle;

    public ApplicationInstanceStatusCache(
        IMemoryCache cache,
        Serilog.ILogger logger,
        ObservabilityDbContext dbContext,
        IClock clock,
        FilterCompletedJobsFromLiveStatusFeatureToggle filterCompletedJobsToggle,
        IReadOnlyDocumentStore<ArgoCDApplication, ArgoCDApplicationId> argoCDApplicationDocumentStore,
        IReadOnlyDocumentStore<ArgoCDApplicationSourceGitState, ArgoCDApplicationSourceGitStateId> argoCDApplicationSourceGitStateDocumentStore,
        HideLiveStatusWithNoResourcesFeatureToggle hideLiveStatusWithNoResourcesFeatureToggle,
        VerifyArgoCDApplicationHealthFeatureToggle verifyArgoCDApplicationHealthFeatureToggle)
    {
        this.cache = cache;
        this.dbContext = dbContext;
        this.clock = clock;
        this.logger = logger;
        this.argoCDApplicationDocumentStore = argoCDApplicationDocumentStore;
        this.filterCompletedJobsToggle = filterCompletedJobsToggle;
        this.hideLiveStatusWithNoResourcesFeatureToggle = hideLiveStatusWithNoResourcesFeatureToggle;
        this.argoCdApplicationSourceGitStateDocumentStore = argoCDApplicationSourceGitStateDocumentStore;
        this.verifyArgoCDApplicationHealthFeatureToggle = verifyArgoCDApplicationHealthFeatureToggle;
    }

    /// <summary>
    /// Each instance can have two entries, one per value of the combine flag, so both must go or
    /// one variant would keep serving the old status.
    /// </summary>
    public void Remove(ApplicationInstanceId applicationInstanceId)
    {
        cache.Remove(GetCacheKey(applicationInstanceId, true));
        cache.Remove(GetCacheKey(applicationInstanceId, false));
    }

    public async Task<CachedApplicationInstanceStatus> GetApplicationInstanceStatus(
        ApplicationInstanceId applicationInstanceId,
        bool combineHealthAndSyncStatus,
        CancellationToken cancellationToken)
    {
        var cacheKey = GetCacheKey(applicationInstanceId, combineHealthAndSyncStatus);

        // A stored null is treated like a miss and triggers a fresh calculation.
        if (cache.TryGetValue(cacheKey, out CachedApplicationInstanceStatus status) && status != null)
        {
            logger.Verbose("{ApplicationInstanceStatusCacheName} - Cache hit for key {CacheKey}", CacheName, cacheKey);
            return status;
        }

        logger.Verbose("{ApplicationInstanceStatusCacheName} - Cache miss for key {CacheKey}", CacheName, cacheKey);

        using var op = logger.BeginTimedOperation("Calculating and caching status for application instance");

        var (deploymentStatus, resourceHealthStatuses, resourceSyncStatuses, lastUpdated) = await GetApplicationResourceStatuses(applicationInstanceId, cancellationToken);

        var now = clock.GetUtcTime().ToInstant();

        // The health set already includes mapped ArgoCD statuses, so it is empty only when no
        // monitored resources and no matching ArgoCD apps exist, including when the instance
        // itself is missing. This result returns before cache.Set, so it is recomputed on every
        // call.
        if (await hideLiveStatusWithNoResourcesFeatureToggle.IsEnabled(cancellationToken) && resourceHealthStatuses.Count == 0)
        {
            return new(ApplicationInstanceLiveStatus.NotSupported, SyncStatusCode.NotApplicable, now);
        }

        // With the flag set, sync codes influence the live status; otherwise only health codes do,
        // and the two results are cached under different keys.
        var combinedStatus = combineHealthAndSyncStatus
                                 ? LiveStatusReducer.CalculateCombinedStatus(deploymentStatus, resourceHealthStatuses, resourceSyncStatuses, now, lastUpdated)
                                 : LiveStatusReducer.CalculateHealthStatus(deploymentStatus, resourceHealthStatuses, now, lastUpdated);

        // Sync status is reduced independently of the combine flag, so both cache variants hold
        // the same sync value for the same data.
        var syncStatus = SyncStatusReducer.Reduce(deploymentStatus, resourceSyncStatuses);

        // Falls back to the calculation time when no timestamp was found.
        var newStatus = new CachedApplicationInstanceStatus(combinedStatus, syncStatus, lastUpdated ?? now);

        cache.Set(cacheKey, newStatus, new MemoryCacheEntryOptions { AbsoluteExpirationRelativeToNow = CacheItemExpiryDuration });

        op.Complete();

        return newStatus;
    }

    private static string GetCacheKey(ApplicationInstanceId applicationInstanceId, bool combineHealthAndSyncStatus)
    {
        // For example, instance id X with the flag true gives the key
        // "ApplicationInstanceStatusCache-X-with-sync".
        var combineHealthAndSyncStatusKey = combineHealthAndSyncStatus ? "with-sync" : "without-sync";

        return $"{CacheName}-{applicationInstanceId}-{combineHealthAndSyncStatusKey}";
    }

    private async Task<ApplicationResourceStatuses> GetApplicationResourceStatuses(
        ApplicationInstanceId applicationInstanceId,
        CancellationToken cancellationToken)
    {
        // Read-only lookup; AsNoTracking keeps the context from tracking an entity that is never
        // saved.
        var appInstance = await dbContext.ApplicationInstances.AsNoTracking()
                                         .FirstOrDefaultAsync(ai => ai.Id == applicationInstanceId, cancellationToken);

        var deploymentStatus = appInstance?.DeploymentStatus ?? ApplicationInstanceDeploymentStatus.Unavailable;

        // A missing instance yields Unavailable with empty sets and no timestamp, so no further
        // queries run.
        if (appInstance == null)
        {
            return new(deploymentStatus, new HashSet<HealthStatusCode>(), new HashSet<SyncStatusCode>(), null);
        }

        // The query stays deferred and is composed further below, then executed three times: for
        // health codes, sync codes and timestamps.
        var resources = dbContext.AppliedKubernetesMonitoredResources.AsNoTracking()
                                 .Where(resource => resource.ApplicationInstanceId == applicationInstanceId);

        // The extra filter is applied only while the toggle is on.
        if (await filterCompletedJobsToggle.IsEnabled(cancellationToken))
            resources = resources.FilterMissingJobs();

        // Only resources reported by the Kubernetes monitor contribute to status and timestamps.
        resources = resources.Where(resource => resource.ResourceSourceType == ResourceSourceType.KubernetesMonitor);

        var octopusHealthStatuses = await resources
                                         .Select(s => s.HealthStatus.Code)
                                         .Distinct()
                                         .ToHashSetAsync(cancellationToken: cancellationToken);

        var octopusSyncStatuses = await resources
                                       .Select(s => s.SyncStatus.Code)
                                       .Distinct()
                                       .ToHashSetAsync(cancellationToken: cancellationToken);



        // Runs as the system because, per the reason string, this class serves both system and
        // user callers. An app matches when any one of its sources has the instance's project,
        // environment and tenant.
        var argCdSourcesForAppInstance = argoCDApplicationDocumentStore
                                        .AsSystemRunner("ApplicationInstanceStatusCache isn't responsible for permission checking as it is used both by the system and users.")
                                        .Query()
                                        .Where(app => app.ApplicationSources.Any(s => s.ProjectId == appInstance.ProjectId &&
                                                                                      s.EnvironmentId == appInstance.EnvironmentId &&
                                                                                      s.TenantId == appInstance.TenantId));

        // ArgoCD codes are mapped onto the same health code type used for Octopus resources, so
        // the sets can be merged.
        var argoCdApplicationHealthStatuses = await argCdSourcesForAppInstance
                                                     .Select(s => ArgoCDStatusMapper.MapArgoCDApplicationHealthStatus(s.HealthStatusCode))
                                                     .Distinct()
                                                     .ToHashSetAsync(cancellationToken: cancellationToken);

        var argoCdApplicationSyncStatuses = await argCdSourcesForAppInstance
                                                  .Select(s => ArgoCDStatusMapper.MapArgoCDApplicationSyncStatus(s.SyncStatusCode))
                                                  .Distinct()
                                                  .ToHashSetAsync(cancellationToken: cancellationToken);

        // After merging, each set holds the distinct codes from both Kubernetes resources and
        // ArgoCD apps.
        octopusHealthStatuses.AddRangeUnique(argoCdApplicationHealthStatuses);
        octopusSyncStatuses.AddRangeUnique(argoCdApplicationSyncStatuses);

        // Only when this toggle is on, each matching app's git sync state, joined on the ArgoCD
        // application id, adds a mapped sync code to the sync set.
        if (await verifyArgoCDApplicationHealthFeatureToggle.IsEnabled(cancellationToken))
        {
            var argoCdApplicationGitSyncStatuses = argCdSourcesForAppInstance.Join(
                                                                                  argoCdApplicationSourceGitStateDocumentStore.Query(),
                                                                                  app => app.Id,
                                                                                  gitState => gitState.ArgoCDApplicationId,
                                                                                  (app, gitState) => new { GitSyncStatusCode = gitState.GitSyncStatusCode });

            octopusSyncStatuses.AddRange(argoCdApplicationGitSyncStatuses.Select(gs => ArgoCDStatusMapper.MapArgoCDGitSyncStatus(gs.GitSyncStatusCode)));
        }

        // Timestamps come from the same filtered resource query used for the status codes.
        var lastUpdated = await resources.Select(r => r.LastUpdated)
                                      .ToListAsync(cancellationToken: cancellationToken);

        // ArgoCD modification times are converted with ToInstant below so they can be compared
        // with the resource timestamps.
        var appsLastModified = await argCdSourcesForAppInstance.Select(app => app.LastModified)
                                                               .ToListAsync(cancellationToken: cancellationToken);

        // The Cast to Instant? makes DefaultIfEmpty yield a single null when there are no
        // timestamps, so Max returns null rather than throwing. For example, an instance with no
        // resources and no matching ArgoCD apps gives null, and the caller then falls back to the
        // current time.
        var mostRecentUpdate = lastUpdated.Concat(appsLastModified.Select(dto => dto.ToInstant())).Cast<Instant?>().DefaultIfEmpty().Max();

        // The sets returned here are the ones the caller checks for emptiness and passes to the
        // reducers.
        return new(deploymentStatus, octopusHealthStatuses, octopusSyncStatuses, mostRecentUpdate);
    }
}
