/*
 * Bundles the settings for a whole run. These are which execution, owner and snapshot it is; the
 * space, project, environment, tenant and channel it targets; the actions to skip; the machines to
 * include or exclude; and switches such as guided failure, forced package download and
 * redeployment, failing target discovery, debug mode and Tentacle retention. The constructor
 * copies every argument unchanged, with no null checks or defaults. Each property is get-only, so
 * an instance cannot change once it is built.
 */
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Projects.Channels;
using Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments.DebugModeValue;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Server.MessageContracts.Features.Tenants;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.StartExecution;

public class ExecutionDto
{
    /// <summary>
    /// The three ReferenceCollection arguments (skipActions, specificMachineIds,
    /// excludedMachineIds) are stored by reference. No empty collection is substituted for null, so
    /// readers see exactly what the caller supplied, and nothing here stops a machine from
    /// appearing in both the specific and the excluded lists.
    /// </summary>
    public ExecutionDto(
        ModellingExecutionId executionId,
        ExecutionType executionType,
        ExecutionOwnerId executionOwnerId,
        ExecutionSnapshotId executionSnapshotId,
        SpaceId spaceId,
        ProjectId projectId,
        DeploymentEnvironmentId environmentId,
        TenantId tenantId,
        ChannelId channelId,
        string deployedById,
        string taskId,
        ReferenceCollection skipActions,
        ReferenceCollection specificMachineIds,
        ReferenceCollection excludedMachineIds,
        bool useGuidedFailure,
        bool forcePackageDownload,
        bool forcePackageRedeployment,
        bool failTargetDiscovery,
        DebugModeValue debugMode,
        RetentionPeriod tentacleRetentionPeriod,
        string manifestVariableSetId)
    {
        ExecutionId = executionId;
        ExecutionType = executionType;
        ExecutionOwnerId = executionOwnerId;
        ExecutionSnapshotId = executionSnapshotId;
        SpaceId = spaceId;
        ProjectId = projectId;
        EnvironmentId = environmentId;
        TenantId = tenantId;
        ChannelId = channelId;
        SkipActions = skipActions;
        SpecificMachineIds = specificMachineIds;
        ExcludedMachineIds = excludedMachineIds;
        DeployedById = deployedById;
        TaskId = taskId;
        // The four booleans from useGuidedFailure to failTargetDiscovery are adjacent in the
        // parameter list. Positional callers must keep their order, because swapping any two still
        // compiles.
        UseGuidedFailure = useGuidedFailure;
        ForcePackageDownload = forcePackageDownload;
        ForcePackageRedeployment = forcePackageRedeployment;
        FailTargetDiscovery = failTargetDiscovery;
        DebugMode = debugMode;
        TentacleRetentionPeriod = tentacleRetentionPeriod;
        ManifestVariableSetId = manifestVariableSetId;
    }

    public ModellingExecutionId ExecutionId { get; }
    public ExecutionType ExecutionType { get; }
    public ExecutionOwnerId ExecutionOwnerId { get; }
    public ExecutionSnapshotId ExecutionSnapshotId { get; }
    public SpaceId SpaceId { get; }
    public ProjectId ProjectId { get; }
    public DeploymentEnvironmentId EnvironmentId { get; }
    public TenantId TenantId { get; }
    public ChannelId ChannelId { get; }
    public ReferenceCollection SkipActions { get; }
    public ReferenceCollection SpecificMachineIds { get; }
    public ReferenceCollection ExcludedMachineIds { get; }
    /// <summary>
    /// Unlike the typed identifiers above, DeployedById, TaskId and ManifestVariableSetId are plain
    /// strings. The compiler therefore cannot stop one of them from being passed where another is
    /// expected.
    /// </summary>
    public string DeployedById { get; }
    public string TaskId { get; }
    public bool UseGuidedFailure { get; }
    public bool ForcePackageDownload { get; }
    public bool ForcePackageRedeployment { get; }
    public bool FailTargetDiscovery { get; }
    public DebugModeValue DebugMode { get; }
    public RetentionPeriod TentacleRetentionPeriod { get; }
    public string ManifestVariableSetId { get; }
}
