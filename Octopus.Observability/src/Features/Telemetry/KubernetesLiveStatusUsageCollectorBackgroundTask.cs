/*
 * Gathers usage telemetry for Kubernetes live status and posts it to Amplitude as backend events
 * every eight hours. Each run loads all active application instances, then fetches their
 * desired-resource information, applied and child resource counts and distinct health statuses in
 * batched queries. Deployments and deployment targets are then loaded in bulk across all space
 * partitions. Instances that are deleting, not Live, have no desired resources or have several
 * deployment IDs are dropped, along with any that lack health statuses. Every remaining instance
 * yields one event per deployment target it references.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NodaTime.Extensions;
using Octopus.Core.Features.AgentCapabilities;
using Octopus.Core.Features.Telemetry.BehaviouralTelemetry.Amplitude;
using Octopus.Core.Features.Telemetry.BehaviouralTelemetry.Events;
using Octopus.Core.Infrastructure.BackgroundServices;
using Octopus.Core.Model.Machines.DeploymentTargets;
using Octopus.Core.Model.Machines.Endpoints;
using Octopus.Core.Model.Projects;
using Octopus.Core.Persistence;
using Octopus.Observability.Features.LiveStatus;
using Octopus.Observability.MessageContracts.Features.Kubernetes;
using Octopus.Observability.Models;
using Octopus.Observability.Persistence.Repositories;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.Machines;
using Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;
using Octopus.Time;
using Serilog;

namespace Octopus.Observability.Features.Telemetry
{
    public class KubernetesLiveStatusUsageCollectorBackgroundTask : IPeriodicBackgroundService
    {
        readonly ApplicationInstanceRepository applicationInstanceRepository;
        readonly KubernetesDesiredResourceRepository kubernetesDesiredResourceRepository;
        readonly AppliedKubernetesMonitoredResourceRepository appliedResourceRepository;
        readonly ChildKubernetesMonitoredResourceRepository childResourceRepository;
        readonly IReadOnlyDocumentStore<Deployment, DeploymentId> deploymentDocumentStore;
        readonly IReadOnlyDocumentStore<DeploymentTarget, string> deploymentTargetStore;
        readonly IClock clock;
        readonly ILogger logger;
        readonly IAmplitudeAnalyticsService amplitudeAnalyticsService;
        /// <summary>
        /// The scheduler waits this long between runs, so usage is sampled three times a day.
        /// </summary>
        public TimeSpan NextPollInterval => TimeSpan.FromHours(8);

        public KubernetesLiveStatusUsageCollectorBackgroundTask(ApplicationInstanceRepository applicationInstanceRepository,
            KubernetesDesiredResourceRepository kubernetesDesiredResourceRepository,
            AppliedKubernetesMonitoredResourceRepository appliedResourceRepository,
            ChildKubernetesMonitoredResourceRepository childResourceRepository,
            IReadOnlyDocumentStore<Deployment, DeploymentId> deploymentDocumentStore,
            IReadOnlyDocumentStore<DeploymentTarget, string> deploymentTargetStore,
            IClock clock,
            IAmplitudeAnalyticsService amplitudeAnalyticsService,
            ILogger logger)
        {
            this.applicationInstanceRepository = applicationInstanceRepository;
            this.kubernetesDesiredResourceRepository = kubernetesDesiredResourceRepository;
            this.appliedResourceRepository = appliedResourceRepository;
            this.childResourceRepository = childResourceRepository;
            this.deploymentDocumentStore = deploymentDocumentStore;
            this.deploymentTargetStore = deploymentTargetStore;
            this.clock = clock;
            this.amplitudeAnalyticsService = amplitudeAnalyticsService;
            this.logger = logger;
        }

        public async Task DoWork(CancellationToken cancellationToken)
        {
            // All events for the run are built first and then posted in a single call.
            var analyticsEvents = await GetEventsForApplicationInstance(cancellationToken);
            await amplitudeAnalyticsService.PostBackendEvents(analyticsEvents, cancellationToken);
        }

        async Task<List<KubernetesLiveStatusUsageAnalyticsEvent>> GetEventsForApplicationInstance(CancellationToken cancellationToken)
        {
            // Captured once, so every event from one run carries the same timestamp.
            var eventTime = clock.GetUtcTime();
            // Materialized because the instances are enumerated twice: once for the ID list and
            // once for filtering.
            var applicationInstances = (await applicationInstanceRepository.GetAllActive(cancellationToken)).ToArray();
            var applicationInstanceIds = applicationInstances.Select(x => x.Id).ToList();

            // These four lookups each take the whole ID list and return results keyed by
            // application instance, so the loop below does dictionary lookups instead of
            // per-instance queries.
            var desiredResourceInfoByApplicationInstance = await kubernetesDesiredResourceRepository.GetAnalyticInformation(applicationInstanceIds, cancellationToken);
            var appliedResourcesCountByApplicationInstance = await appliedResourceRepository.GetResourceCountPerApplicationInstance(applicationInstanceIds, cancellationToken);
            var distinctResourceStatusesByApplicationInstance = await appliedResourceRepository.GetDistinctHealthStatusesPerApplicationInstance(applicationInstanceIds, cancellationToken);
            var childResourcesCountByApplicationInstance = await childResourceRepository.GetResourceCountPerApplicationInstance(applicationInstanceIds, cancellationToken);

            // Deployment IDs from every instance are flattened into one batch load.
            var desiredResourceDeploymentIds = desiredResourceInfoByApplicationInstance.SelectMany(d => d.Value.DeploymentIds).ToArray();
            // GetManyAsync drops IDs it cannot load, so a deployment can be absent from the
            // dictionary; the event falls back to a placeholder release ID for those.
            var deployments = await deploymentDocumentStore.ForAllSpacePartitions("Background task runs for all spaces at once").GetManyAsync(desiredResourceDeploymentIds, cancellationToken);
            var deploymentsByDeploymentId = deployments.ToDictionary(d => d.Id);

            // Resource source IDs name deployment targets; the loaded targets are keyed by machine
            // ID so the loop can match them with ToMachineId on each resource source ID.
            var deploymentTargetIds = desiredResourceInfoByApplicationInstance.SelectMany(d => d.Value.ResourceSourceIds).Select(id => id.Value).ToArray();
            var deploymentTargets = (await deploymentTargetStore.ForAllSpacePartitions("Background task runs for all spaces at once").GetManyAsync(deploymentTargetIds, cancellationToken)).ToDictionary(t => t.Id.ToMachineId());

            // Evaluated lazily as the foreach runs, applying IgnoreApplicationInstance to each
            // instance.
            var validApplicationInstances = applicationInstances.Where(v => !IgnoreApplicationInstance(v, desiredResourceInfoByApplicationInstance));
            var analyticsEvents = new List<KubernetesLiveStatusUsageAnalyticsEvent>();
            foreach (var applicationInstance in validApplicationInstances)
            {
                // An instance with no recorded health statuses cannot have its health reduced, so
                // no event is produced for it.
                if (!distinctResourceStatusesByApplicationInstance.TryGetValue(applicationInstance.Id, out var distinctResourceStatuses))
                {
                    logger.Information("Skipping live status usage collection for {ApplicationInstanceId} due to {Reason}", applicationInstance.Id, "missing resource health statuses");
                    continue;
                }

                // The health is derived from the deployment status, the set of distinct resource
                // statuses, the current time and when the instance last changed. The clock is read
                // again here rather than reusing eventTime.
                var deploymentHealth = LiveStatusReducer.CalculateHealthStatus(
                    applicationInstance.DeploymentStatus,
                    distinctResourceStatuses.ToHashSet(),
                    clock.GetUtcTime().ToInstant(),
                    applicationInstance.LastUpdated);

                if (!desiredResourceInfoByApplicationInstance.TryGetValue(applicationInstance.Id, out var desiredResourceInfo))
                {
                    logger.Information("Skipping live status usage collection for {ApplicationInstanceId} due to {Reason}", applicationInstance.Id, "missing desired resource information");
                    continue;
                }
                // Counts distinct IDs, so repeats of a single deployment ID are still accepted and
                // its first entry is used below.
                if (desiredResourceInfo.DeploymentIds.Distinct().Count() > 1)
                {
                    logger.Information("Skipping live status usage collection for {ApplicationInstanceId} due to {Reason}", applicationInstance.Id, "duplicate deployment IDs");
                    continue;
                }

                // One event is created per deployment target, so an instance deployed to two
                // targets is reported twice, with the same health and counts but different machine
                // details.
                foreach (var resourceSourceId in desiredResourceInfo.ResourceSourceIds)
                {
                    // Only the target that could not be loaded is skipped; other targets of the
                    // same instance still produce events.
                    if (!deploymentTargets.TryGetValue(resourceSourceId.ToMachineId(), out var deploymentTarget))
                    {
                        logger.Information("Skipping live status usage collection for {ApplicationInstanceId} due to {Reason} '{DeploymentTargetId}'", applicationInstance.Id, "missing deployment target", resourceSourceId);
                        continue;
                    }

                    _ = deploymentsByDeploymentId.TryGetValue(desiredResourceInfo.DeploymentIds.First(), out var deployment);
                    // There should only ever be a single deployment ID for a given application instance
                    var newEvent = CreateEvent(applicationInstance, deploymentHealth, desiredResourceInfo.Count, appliedResourcesCountByApplicationInstance, childResourcesCountByApplicationInstance, deploymentTarget, desiredResourceInfo.DeploymentIds.First(), deployment!, eventTime);
                    analyticsEvents.Add(newEvent);
                }
            }

            return analyticsEvents;
        }

        /// <summary>
        /// Flattens the instance, target and deployment details into the event. A null deployment
        /// gives a placeholder release ID.
        /// </summary>
        static KubernetesLiveStatusUsageAnalyticsEvent CreateEvent(ApplicationInstance applicationInstance,
            ApplicationInstanceLiveStatus deploymentHealth,
            int desiredResourceCount,
            Dictionary<ApplicationInstanceId, int> appliedResourcesCountByApplicationInstance,
            Dictionary<ApplicationInstanceId, int> childResourcesCountByApplicationInstance,
            DeploymentTarget deploymentTarget,
            DeploymentId deploymentId,
            Deployment deployment,
            DateTimeOffset eventTime)
        {
            // Only Kubernetes agent endpoints have agent details; for any other endpoint the
            // version, monitor flag and monitor status are all null.
            var agentDetails = deploymentTarget.Endpoint is KubernetesTentacleEndpoint kubernetesTentacleEndpoint
                ? kubernetesTentacleEndpoint.KubernetesAgentDetails
                : null;
            var agentVersion = agentDetails?.AgentVersion;
            var agentFeatureToggles = agentDetails?.KubernetesMonitorEnabled;
            var monitorStatus = agentDetails?.KubernetesMonitorStatus;
            // Applied and child resources are added together, and an instance missing from either
            // dictionary counts as zero there; for example 3 applied and 5 child resources report
            // 8.
            var appliedResourcesCount = appliedResourcesCountByApplicationInstance.GetValueOrDefault(applicationInstance.Id, defaultValue: 0) + childResourcesCountByApplicationInstance.GetValueOrDefault(applicationInstance.Id, defaultValue: 0);

            // Cluster and agent IDs are always sent as null by this task.
            return new KubernetesLiveStatusUsageAnalyticsEvent(
                eventTime: eventTime,
                projectId: applicationInstance.ProjectId,
                environmentId: applicationInstance.EnvironmentId,
                tenantId: applicationInstance.TenantId,
                deploymentId: deploymentId,
                releaseId: deployment?.ReleaseId.ToString() ?? "Could not load from deployment",
                machineType: deploymentTarget.DeploymentTargetType,
                machineId: deploymentTarget.Id.ToMachineId(),
                clusterId: null,
                agentId: null,
                deploymentMachineType: deploymentTarget.Endpoint.DeploymentTargetType.Id.UseKubernetesAgentInsteadOfKubernetesTentacle(),
                agentVersion: agentVersion,
                agentFeatureToggles: agentFeatureToggles,
                monitorStatus: monitorStatus,
                deploymentHealth: deploymentHealth.ToString(),
                resourceRelationshipCount: desiredResourceCount,
                appliedResourceCount: appliedResourcesCount
            );
        }

        /// <summary>
        /// Returns true for instances that must not be reported: deleting, not Live, without
        /// desired resources, or with more than one deployment ID.
        /// </summary>
        static bool IgnoreApplicationInstance(ApplicationInstance applicationInstance, Dictionary<ApplicationInstanceId, DesiredResourcesAnalyticInformation> desiredResourceInfoByApplicationInstance)
        {
            // Soon to be deleted, exclude
            if (applicationInstance.IsDeleting)
            {
                return true;
            }

            // Only Live instances are reported; any other status is skipped.
            if (applicationInstance.DeploymentStatus != ApplicationInstanceDeploymentStatus.Live)
            {
                return true;
            }

            // A desired-resource count of zero means nothing is tracked for the instance, so it is
            // excluded alongside instances with no entry at all.
            if (!desiredResourceInfoByApplicationInstance.TryGetValue(applicationInstance.Id, out var desiredResourceInfo) ||
                desiredResourceInfo.Count == 0 ||
                desiredResourceInfo.DeploymentIds.Count > 1)
            {
                return true;
            }
            return false;
        }
    }
}
