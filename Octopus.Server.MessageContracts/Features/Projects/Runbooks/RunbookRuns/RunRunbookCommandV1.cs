/*
 * Command to run a runbook. The space and runbook ids are fixed by the constructor, and everything
 * else is an optional setting. The snapshot is picked through UseDefaultSnapshot or
 * RunbookSnapshotNameOrId, and EnvironmentIds lists where to run. Collections start empty, so
 * unset options read as empty rather than null.
 */
using System;
using System.Collections.Generic;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Server.MessageContracts.Features.Tenants;
using DebugModeValue = Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments.DebugModeValue.DebugModeValue;

namespace Octopus.Server.MessageContracts.Features.Projects.Runbooks.RunbookRuns;

/// <summary>Runs a runbook's snapshot (the one named, or the published one) in each environment given, for the tenant if any.</summary>
public class RunRunbookCommandV1(SpaceId spaceId, RunbookId runbookId) : ICommand<RunRunbookCommandV1, RunRunbookResponseV1>
{
    public SpaceId SpaceId { get; } = spaceId;
    public RunbookId RunbookId { get; } = runbookId;
    /// <summary>
    /// Optional; stays null unless the caller names the project.
    /// </summary>
    public ProjectId? ProjectId { get; set; }
    public TenantId? TenantId { get; set; }
    public bool UseDefaultSnapshot { get; set; }
    public string? RunbookSnapshotNameOrId { get; set; }
    public DeploymentEnvironmentId[] EnvironmentIds { get; set; } = Array.Empty<DeploymentEnvironmentId>();
    public bool ForcePackageDownload { get; set; }
    public string[] SkipActions { get; set; } = Array.Empty<string>();
    public string[] SpecificMachineIds { get; set; } = Array.Empty<string>();
    public string[] ExcludedMachineIds { get; set; } = Array.Empty<string>();
    public PriorityModeValue? Priority { get; set; }
    /// <summary>
    /// Nullable, unlike the plain bool on RunGitRunbookRun, so "not given" stays distinct from an
    /// explicit false.
    /// </summary>
    public bool? UseGuidedFailure { get; set; }
    public DebugModeValue? DebugMode { get; set; }
    public Dictionary<string, string> FormValues { get; set; } = new();
    /// <summary>
    /// The queue time and its expiry both stay null unless set.
    /// </summary>
    public DateTimeOffset? QueueTime { get; set; }
    public DateTimeOffset? QueueTimeExpiry { get; set; }
}
