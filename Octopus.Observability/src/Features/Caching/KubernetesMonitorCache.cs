/*
 * Answers whether a Kubernetes monitor installation is registered against a machine, and caches
 * the true or false answer in memory per installation and machine pair. On a cache miss it queries
 * the relational store in a read-committed transaction for a monitor matching both ids. Remove
 * evicts one pair so the next check goes back to the store. Both methods build the same key
 * through GetCacheKey.
 */
using System.Data;
using Octopus.Core;
using Octopus.Core.Extensions;
using Octopus.Core.Model.Observability;
using Octopus.Core.RelationalStorage;
using Octopus.Server.MessageContracts.Features.Machines;
using Octopus.Server.MessageContracts.Features.Observability;
using Octopus.Server.MessageContracts.Grpc;
using Microsoft.Extensions.Caching.Memory;
using Serilog;

namespace Octopus.Observability.Features.Caching;

public class KubernetesMonitorCache
{
    /// <summary>
    /// A cached answer, including false, can be up to ten minutes out of date unless Remove is
    /// called for that pair.
    /// </summary>
    private static readonly TimeSpan CacheItemExpiryDuration = TimeSpan.FromMinutes(10);
    private readonly IMemoryCache cache;
    private readonly ILogger logger;
    private readonly IRawRelationalStore rawRelationalStore;

    public KubernetesMonitorCache(IMemoryCache cache, ILogger logger, IRawRelationalStore rawRelationalStore)
    {
        this.cache = cache;
        this.logger = logger;
        this.rawRelationalStore = rawRelationalStore;
    }

    public void Remove(KubernetesMonitorInstallationId installationId, MachineId machineId,
        CancellationToken cancellationToken)
    {
        var cacheKey = GetCacheKey(installationId, machineId);
        cache.Remove(cacheKey);
    }

    public async Task<bool> MonitorCanActOnMachine(KubernetesMonitorInstallationId installationId,
        MachineId machineId,
        CancellationToken cancellationToken)
    {
        var cacheKey = GetCacheKey(installationId, machineId);
        logger.Verbose("Hitting KubernetesMonitorCache for key {Key}", cacheKey);

        // The factory runs only on a miss, and its boolean result is stored under the key with the
        // expiry set below.
        return await cache.GetOrCreateAsync(cacheKey, async (entry) =>
        {
            logger.Verbose("Cache miss, finding Kubernetes Monitor in store");
            entry.AbsoluteExpirationRelativeToNow = CacheItemExpiryDuration;

            using var transaction = await rawRelationalStore.BeginTransactionAsync(nameof(MonitorCanActOnMachine), cancellationToken, IsolationLevel.ReadCommitted);
            // Monitors are matched by gRPC client id, so the installation id is converted before
            // the query.
            var grpcClientId = installationId.ToGrpcClientId();
            return await transaction.Query<KubernetesMonitor>()
                .Where(monitor => monitor.GrpcClientId == grpcClientId && monitor.MachineId == machineId)
                .AsNoTracking()
                .AnyAsync(cancellationToken);
        });
    }

    private static string GetCacheKey(KubernetesMonitorInstallationId installationId, MachineId machineId)
    {
        // The key joins the class name with both ids, for example
        // "KubernetesMonitorCache-{installationId}-{machineId}", using their string forms.
        return $"{nameof(KubernetesMonitorCache)}-{installationId}-{machineId}";
    }
}
