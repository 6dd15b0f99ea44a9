/*
 * Gathers the options for one deployment: environment and release must be set by initializer,
 * tenant and priority are optional, and the collections and form values start empty so they are
 * not null unless replaced.
 */
using System;
using System.Collections.Generic;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Tenants;

namespace Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;

/// <summary>Creates a deployment of a release to an environment (for a tenant, if given), with its server task.</summary>
public class CreateDeploymentCommand : ICommand<CreateDeploymentCommand, CreateDeploymentResponse>
{
    public TenantId? TenantId { get; set; }
    public required DeploymentEnvironmentId EnvironmentId { get; set; }
    public required ReleaseId ReleaseId { get; set; }
    public ReferenceCollection SkipActions { get; set; } = new();
    public bool ForcePackageDownload { get; set; }
    public bool UseGuidedFailure { get; set; }
    public ReferenceCollection SpecificMachineIds { get; set; } = new();
    public ReferenceCollection ExcludedMachineIds { get; set; } = new();
    public bool ForcePackageRedeployment { get; set; }
    public PriorityModeValue? Priority { get; set; }
    /// <summary>
    /// Values may be null, and keys are not checked against any form here.
    /// </summary>
    public Dictionary<string, string?> FormValues { get; set; } = new();
    /// <summary>
    /// Both queue times are null unless set; as DateTimeOffset each keeps its UTC offset.
    /// </summary>
    public DateTimeOffset? QueueTime { get; set; }
    public DateTimeOffset? QueueTimeExpiry { get; set; }
}
