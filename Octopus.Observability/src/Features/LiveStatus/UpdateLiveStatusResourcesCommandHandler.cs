/*
 * Applies a batch of monitored-resource state reported for one application instance. Instances
 * flagged as deleting are skipped. Otherwise the batch size is recorded on two metrics, and
 * present, child, missing and unknown resources are upserted through IncomingResourceHelper.
 * Finally the instance's last-updated time is bumped. Every path returns an empty response.
 */
using Octopus.Observability.MessageContracts.Features.Kubernetes;
using Octopus.Observability.Persistence.Repositories;
using Octopus.Server.Extensibility.Mediator;
using Serilog;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Features.Kubernetes.ManifestSanitizers;
using Octopus.Server.MessageContracts.Features.Kubernetes;
using Octopus.Core.Infrastructure.OpenTelemetry.MetricProducers;
using Octopus.Observability.Features.LiveStatus.Rules.WhenDeploymentCompletes;

namespace Octopus.Observability.Features.LiveStatus;

public class UpdateLiveStatusResourcesCommandHandler : IHandleCommand<UpdateLiveStatusResourcesCommand, UpdateLiveStatusResourcesResponse>
{
    readonly ILogger logger;
    readonly ApplicationInstanceRepository applicationInstanceRepository;
    readonly AppliedKubernetesMonitoredResourceRepository appliedResourceRepository;
    readonly ChildKubernetesMonitoredResourceRepository childResourceRepository;
    readonly ManifestNormalizer manifestNormalizer;
    readonly LiveStatusMetricProducer liveStatusMetrics;

    public UpdateLiveStatusResourcesCommandHandler(ILogger logger,
        ApplicationInstanceRepository applicationInstanceRepository,
        AppliedKubernetesMonitoredResourceRepository appliedResourceRepository,
        ChildKubernetesMonitoredResourceRepository childResourceRepository,
        ManifestNormalizer manifestNormalizer,
        LiveStatusMetricProducer liveStatusMetrics)
    {
        this.logger = logger;
        this.applicationInstanceRepository = applicationInstanceRepository;
        this.appliedResourceRepository = appliedResourceRepository;
        this.childResourceRepository = childResourceRepository;
        this.manifestNormalizer = manifestNormalizer;
        this.liveStatusMetrics = liveStatusMetrics;
    }

    public async Task<UpdateLiveStatusResourcesResponse> Handle(UpdateLiveStatusResourcesCommand command, CancellationToken cancellationToken)
    {
        // The instance is loaded first because its IsDeleting flag decides whether anything is
        // recorded or written.
        var appInstance = await applicationInstanceRepository.Get(command.ApplicationInstanceId, cancellationToken);
        
        // A deleting instance returns before metrics are recorded, resources are upserted or the
        // timestamp is bumped.
        if (appInstance.IsDeleting)
        {
            logger.Verbose("Attempted to update resource attached to ApplicationInstance: {ApplicationInstanceId}, but it is currently being deleted.", command.ApplicationInstanceId);
            return new UpdateLiveStatusResourcesResponse();
        }
        
        // The total counts every incoming item across the four lists; for example, 3 present, 2
        // child, 1 missing and 0 unknown give 6.
        var total = command.PresentMonitoredResources.Count + command.ChildMonitoredResources.Count + 
                    command.MissingMonitoredResources.Count + command.UnknownMonitoredResources.Count;
        
        // The same total is recorded on both metrics.
        liveStatusMetrics.LiveStatusUpdateResourceCount.Record(total);
        liveStatusMetrics.LiveStatusUpdateKubernetesResourceCount.Record(total);

        // All four collections go to the helper in one call, together with the machine's resource
        // source id, and the helper decides how each category is stored.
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

        // This runs only after UpsertAll completes without throwing, so a failed batch leaves the
        // last-updated time unchanged.
        await applicationInstanceRepository.BumpLastUpdatedTime(command.ApplicationInstanceId, cancellationToken);

        return new UpdateLiveStatusResourcesResponse();
    }
}
