/*
 * Replaces the stored live status of one application instance on one machine with the set of
 * resources a monitor reported. If the instance is being deleted, nothing is changed. Otherwise
 * the handler records the reported resource count, prunes stored child resources that were not
 * reported, and upserts the present, child, missing and unknown resources. It then bumps the
 * instance's last-updated time. The steps run in sequence, and an exception in any step skips the
 * ones after it.
 */
using System.Linq;
using Octopus.Core.Features.Kubernetes.ManifestSanitizers;
using Octopus.Core.Infrastructure.OpenTelemetry.MetricProducers;
using Octopus.Observability.MessageContracts.Features.Kubernetes;
using Octopus.Observability.Models;
using Octopus.Observability.Persistence.Repositories;
using Octopus.Server.Extensibility.Mediator;
using Serilog;

namespace Octopus.Observability.Features.LiveStatus;

public class ReplaceLiveStatusResourcesCommandHandler : IHandleCommand<ReplaceLiveStatusResourcesCommand, ReplaceLiveStatusResourcesResponse>
{
    readonly ILogger logger;
    readonly ChildKubernetesMonitoredResourceRepository childResourceRepository;
    readonly AppliedKubernetesMonitoredResourceRepository appliedResourceRepository;
    readonly ApplicationInstanceRepository applicationInstanceRepository;
    private readonly ManifestNormalizer manifestNormalizer;
    private readonly LiveStatusMetricProducer liveStatusMetrics;

    public ReplaceLiveStatusResourcesCommandHandler(
        ILogger logger,
        ChildKubernetesMonitoredResourceRepository childResourceRepository,
        ApplicationInstanceRepository applicationInstanceRepository,
        AppliedKubernetesMonitoredResourceRepository appliedResourceRepository,
        ManifestNormalizer manifestNormalizer,
        LiveStatusMetricProducer liveStatusMetrics)
    {
        this.logger = logger;
        this.childResourceRepository = childResourceRepository;
        this.appliedResourceRepository = appliedResourceRepository;
        this.applicationInstanceRepository = applicationInstanceRepository;
        this.manifestNormalizer = manifestNormalizer;
        this.liveStatusMetrics = liveStatusMetrics;
    }

    public async Task<ReplaceLiveStatusResourcesResponse> Handle(ReplaceLiveStatusResourcesCommand command, CancellationToken cancellationToken)
    {
        // The result of Get is dereferenced directly. A deleting instance returns early, before
        // any metric, prune or upsert.
        if ((await applicationInstanceRepository.Get(command.ApplicationInstanceId, cancellationToken)).IsDeleting)
        {
            logger.Verbose("Attempted to replace resource attached to ApplicationInstance: {ApplicationInstanceId}, but it is currently being deleted.", command.ApplicationInstanceId);
            return new ReplaceLiveStatusResourcesResponse();
        }

        // This sums all four reported lists. For example, 3 present, 5 child, 1 missing and 0
        // unknown gives 9.
        var totalResourcesReported = command.PresentMonitoredResources.Count +
                                     command.ChildMonitoredResources.Count +
                                     command.MissingMonitoredResources.Count +
                                     command.UnknownMonitoredResources.Count;

        liveStatusMetrics.LiveStatusUpdateResourceCount.Record(totalResourcesReported);
        // The same total goes to both instruments.
        liveStatusMetrics.LiveStatusUpdateKubernetesResourceCount.Record(totalResourcesReported);

        // Only child resources supply the keep-list of keys. Present, missing and unknown
        // resources play no part in pruning.
        var resourceKeys = command.ChildMonitoredResources.Select(x => x.ResourceKey()).ToArray();

        // Pruning uses the child repository only, for this instance and this machine's resource
        // source. It runs before the upsert, so rows written by the upsert are not affected by it.
        await childResourceRepository.PruneOtherKubernetesMonitoredResources(
            command.ApplicationInstanceId,
            command.MachineId.ToResourceSourceId(),
            resourceKeys,
            cancellationToken);

        await IncomingResourceHelper.UpsertAll(
            appliedResourceRepository,
            childResourceRepository,
            command.PresentMonitoredResources,
            command.ChildMonitoredResources,
            command.MissingMonitoredResources,
            command.UnknownMonitoredResources,
            manifestNormalizer,
            command.ApplicationInstanceId,
            command.MachineId.ToResourceSourceId(),
            cancellationToken);

        // This is reached only after pruning and upserting complete. If either step throws, the
        // time is not bumped.
        await applicationInstanceRepository.BumpLastUpdatedTime(command.ApplicationInstanceId, cancellationToken);

        return new ReplaceLiveStatusResourcesResponse();
    }
}
