/*
 * Reacts to deployment events. Once a deployment has completed, it deletes the desired and applied
 * resource records that the repository reports as absent from the latest deployment. It then tells
 * each related Kubernetes monitor, over its gRPC stream, to prune other versions. Deletion runs
 * under a retry policy before any monitor is contacted. Monitors are notified only when the
 * desired-resource delete reports at least one removed record. A missing stream connection for one
 * monitor is logged and skipped.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NServiceBus;
using Octopus.Core.Grpc.Stream;
using Octopus.Core.Infrastructure.ServiceBus;
using Octopus.Core.Model.Observability;
using Octopus.Core.Persistence;
using Octopus.Observability.MessageContracts;
using Octopus.Observability.Persistence.Repositories;
using Octopus.Server.Extensibility.Mediator;
using Octopus.Server.MessageContracts.Features.Kubernetes;
using Octopus.Server.MessageContracts.Features.Observability;
using Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;
using Octopus.Server.MessageContracts.Grpc;
using Polly;
using Serilog;
using KubernetesMonitorInstallationId = Octopus.Server.MessageContracts.Features.Observability.KubernetesMonitorInstallationId;
using MachineId = Octopus.Server.MessageContracts.Features.Machines.MachineId;
using ApplicationInstanceId = Octopus.Observability.MessageContracts.ApplicationInstanceId;
using ClusterId = Octopus.Observability.MessageContracts.ClusterId;
using Version = Octopus.Observability.MessageContracts.Version;
using Octopus.Core.Extensions;
using Octopus.Observability.MessageContracts.Features.Kubernetes;

namespace Octopus.Observability.Features.LiveStatus.Rules.WhenDeploymentCompletes;

/// <summary>
/// When a deployment completes, remove old desired resources from the previous deployment
/// so that any resources that are no longer in the manifest are no longer tracked in live status
/// </summary>
[Endpoint("MessageBusEndpoint")]
public class PruneOldDesiredResourcesFromLiveStatus : IEventuallyHandleEvent<DeploymentEvent>
{
    readonly KubernetesDesiredResourceRepository kubernetesDesiredResourceRepository;
    readonly AppliedKubernetesMonitoredResourceRepository appliedResourceRepository;
    readonly ILogger logger;
    readonly IStreamConnectionManager<ClientToServerStream, ServerToClientStream> streamConnectionManager;
    readonly IDocumentStore<KubernetesMonitor, KubernetesMonitorId> kubernetesMonitorDocumentStore;

    public PruneOldDesiredResourcesFromLiveStatus(KubernetesDesiredResourceRepository kubernetesDesiredResourceRepository,
        ILogger logger,
        IStreamConnectionManager<ClientToServerStream, ServerToClientStream> streamConnectionManager, IDocumentStore<KubernetesMonitor, KubernetesMonitorId> kubernetesMonitorDocumentStore,
        AppliedKubernetesMonitoredResourceRepository appliedResourceRepository)
    {
        this.kubernetesDesiredResourceRepository = kubernetesDesiredResourceRepository;
        this.appliedResourceRepository = appliedResourceRepository;
        this.logger = logger;
        this.streamConnectionManager = streamConnectionManager;
        this.kubernetesMonitorDocumentStore = kubernetesMonitorDocumentStore;
    }

    public async Task Handle(DeploymentEvent @event, CancellationToken cancellationToken)
    {
        // Only the Completed event type reaches the pruning logic; every other event type returns
        // without touching storage.
        if (@event.EventType != DeploymentEventType.Completed)
            return;

        // The result carries the application instance id, the unwanted desired resource ids, the
        // related resource source ids and the latest deployment id that the rest of the method
        // uses.
        var result = await kubernetesDesiredResourceRepository.GetResourcesThatAreNotDeployedInTheLatestDeployment(@event.DeploymentId, cancellationToken);

        // The property pattern fails both when the result is null and when the id list is empty,
        // so either case exits before any deletion, retry or monitor lookup.
        if (result is not { UnwantedDesiredResourceIds.Count: > 0 })
            return;

        var deletedCount = 0;

        // Any exception triggers a retry, up to five times after the first attempt, waiting i×3
        // seconds: 3, 6, 9, 12 and then 15 seconds, 45 seconds in all. If the sixth attempt
        // throws, the exception escapes the handler and no monitor is notified.
        await Policy.Handle<Exception>()
            .WaitAndRetryAsync(5, i => TimeSpan.FromSeconds(i * 3), (ex, _) =>
            {
                logger.Error(ex,
                    "Failed to delete {ResourceCount} desired resources, retrying",
                    result.UnwantedDesiredResourceIds.Count);
            })
            .ExecuteAsync(async (ct) =>
            {
                // Applied records are deleted first with the same instance and id list as the
                // desired delete. Because a retry re-runs the whole lambda, both deletes repeat
                // even when only the second one failed.
                await appliedResourceRepository.DeleteImmediately(
                    result.ApplicationInstanceId, result.UnwantedDesiredResourceIds, ct);

                // deletedCount holds only the desired-resource delete's count from the attempt
                // that succeeded; the applied delete's result is not counted.
                deletedCount = await kubernetesDesiredResourceRepository.DeleteImmediately(
                    result.ApplicationInstanceId, result.UnwantedDesiredResourceIds, ct);
            }, cancellationToken);

        // Zero means no desired rows matched the ids, for example when an earlier failed attempt
        // had already removed them, and in that case no prune command is sent.
        if (deletedCount == 0)
        {
            logger.Verbose("No old live status desired resources to prune from previous deployments");
            return;
        }

        logger.Verbose("Pruned {Count} old live status desired resources from previous deployments", deletedCount);

        // Monitors are matched by converting each one's MachineId to a resource source id and
        // checking it against the result's related source ids.
        var relevantInstallations = await kubernetesMonitorDocumentStore.Query()
            .Where(l => result.RelatedResourceSourceIds.Contains(l.MachineId.ToResourceSourceId()))
            .ToListAsync(cancellationToken);

        foreach (var kubernetesMonitor in relevantInstallations)
        {
            // ApplicationInstanceId is converted to a string, ClusterId takes the monitor's
            // machine id, and Version takes the latest deployment id from the repository result.
            var pruneCommand = new PruneOtherVersionsCommand
            {
                ApplicationInstanceId = new ApplicationInstanceId
                {
                    Value = result.ApplicationInstanceId.Value.ToString()
                },
                ClusterId = new ClusterId
                {
                    Value = kubernetesMonitor.MachineId.Value
                },
                Version = new Version
                {
                    Value = result.LatestDeploymentId.Value
                }
            };

            // Only a missing stream connection is caught, separately for each monitor, so the loop
            // continues with the next monitor. Any other exception ends the loop, with the records
            // already deleted.
            try
            {
                await SendGrpcMessage(kubernetesMonitor.InstallationId, pruneCommand, cancellationToken);
            }
            catch (StreamConnectionNotFoundException streamConnectionNotFoundException)
            {
                logger.Warning(streamConnectionNotFoundException,
                    "Failed to send prune resources command to Kubernetes Monitor due to missing grpc connection");
            }
        }
    }
    
    async Task SendGrpcMessage(KubernetesMonitorInstallationId installationId,
        PruneOtherVersionsCommand command,
        CancellationToken cancellationToken)
    {
        // The command is queued on the stream identified by the monitor's installation id, wrapped
        // in a ServerToClientStream whose PruneOtherVersionsCommand is set.
        await streamConnectionManager.QueueMessage(StreamConnectionId.FromKubernetesMonitorInstallationId(installationId),
            new ServerToClientStream { PruneOtherVersionsCommand = command },
            cancellationToken);
    }
}
