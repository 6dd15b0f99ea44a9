/*
 * Snapshot of a deployment's progress as a transfer object: initialisation and failure flags,
 * steps still queued and steps in progress, acquired packages and Git resources, and retention and
 * offline-artifact bookkeeping.
 */
using System.Collections.Generic;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus
{
    public class DeploymentStateDto(
        bool isInitialized,
        bool failureEncountered,
        Queue<PlannedStepDto> plannedSteps,
        List<PlannedStepDto> currentSteps,
        AcquiredPackageMapDto acquiredPackages,
        AcquiredGitResourceMapDto acquiredGitResources,
        List<RequiredRetentionProcessingDto> retentionProcessing,
        bool isRetentionStepPlanned,
        List<string> offlineArtifactTargetIds,
        bool isOfflineArtifactStepPlanned)
    {
        public bool IsInitialized { get; } = isInitialized;

        public bool FailureEncountered { get; } = failureEncountered;

        /// <summary>
        /// A Queue, so steps leave in the order they were enqueued; this queue and the lists are
        /// held by reference, so their contents can change even though the properties are get-only.
        /// </summary>
        public Queue<PlannedStepDto> PlannedSteps { get; } = plannedSteps;

        public List<PlannedStepDto> CurrentSteps { get; } = currentSteps;

        public AcquiredPackageMapDto AcquiredPackages { get; } = acquiredPackages;

        public AcquiredGitResourceMapDto AcquiredGitResources { get; } = acquiredGitResources;

        public List<RequiredRetentionProcessingDto> RetentionProcessing { get; } = retentionProcessing;

        /// <summary>
        /// The only property with a setter, so this flag alone can be replaced after construction.
        /// </summary>
        public bool IsRetentionStepPlanned { get; set; } = isRetentionStepPlanned;

        public List<string> OfflineArtifactTargetIds { get; } = offlineArtifactTargetIds;

        public bool IsOfflineArtifactStepPlanned { get; } = isOfflineArtifactStepPlanned;
    }
}
