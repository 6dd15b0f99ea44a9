/*
 * Settings for one run of a Git-held runbook. Only the environment is fixed by the constructor;
 * every other option can be set afterwards. The arrays start empty and FormValues starts as an
 * empty dictionary, so unset options read as empty rather than null.
 */
using System;
using System.Collections.Generic;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;
using Octopus.Server.MessageContracts.Features.Tenants;
using DebugModeValue = Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments.DebugModeValue.DebugModeValue;

namespace Octopus.Server.MessageContracts.Features.Projects.Runbooks.RunbookRuns;

/// <summary>One run of a runbook kept in Git: its environment and the choices made for it.</summary>
public class RunGitRunbookRun(DeploymentEnvironmentId environmentId)
{
    public DeploymentEnvironmentId EnvironmentId { get; } = environmentId;
    /// <summary>
    /// Left null unless a tenant is given for this run.
    /// </summary>
    public TenantId? TenantId { get; set; }
    public bool ForcePackageDownload { get; set; }
    public string[] SkipActions { get; set; } = Array.Empty<string>();
    public string[] SpecificMachineIds { get; set; } = Array.Empty<string>();
    public string[] ExcludedMachineIds { get; set; } = Array.Empty<string>();
    public PriorityModeValue? Priority { get; set; }
    /// <summary>
    /// A plain bool, so it is false unless set; RunRunbookCommandV1 uses bool? for the same option.
    /// </summary>
    public bool UseGuidedFailure { get; set; }
    public DebugModeValue? DebugMode { get; set; }
    public Dictionary<string, string> FormValues { get; set; } = new();
    /// <summary>
    /// Both queue times are optional and stay null unless set.
    /// </summary>
    public DateTimeOffset? QueueTime { get; set; }
    public DateTimeOffset? QueueTimeExpiry { get; set; }
}
