/*
 * Periodic job that runs every 24 hours and removes orphaned rows from the database manifest and
 * JSON patch stores. It does nothing while the database-storage toggle is off. Manifests are
 * cleaned before patches, and if the manifest cleanup throws, the patch cleanup does not run.
 */
using Octopus.Core.Infrastructure.BackgroundServices;
using Octopus.Observability.Persistence.Repositories;
using Octopus.Core.Features.Kubernetes;

namespace Octopus.Observability.Persistence;

public class CleanupOrphanedManifestBackgroundTask(
    IDatabaseManifestRepository manifestRepository,
    IDatabaseJsonPatchRepository jsonPatchRepository,
    StoreKLOSManifestsInTheDatabaseFeatureToggle storeKlosManifestsInTheDatabaseFeatureToggle) : IPeriodicBackgroundService
{
    public TimeSpan NextPollInterval => TimeSpan.FromHours(24);

    public async Task DoWork(CancellationToken cancellationToken)
    {
        if (!storeKlosManifestsInTheDatabaseFeatureToggle.IsEnabled)
            return;

        await manifestRepository.CleanupOrphans(cancellationToken);
        await jsonPatchRepository.CleanupOrphans(cancellationToken);
    }
}
