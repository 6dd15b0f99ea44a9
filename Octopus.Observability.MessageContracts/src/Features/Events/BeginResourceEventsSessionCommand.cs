using System.ComponentModel.DataAnnotations;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Attributes;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Machines;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Server.MessageContracts.Features.Tenants;

namespace Octopus.Observability.MessageContracts.Features.Events;

/// <summary>Starts a session that fetches the Kubernetes events of a resource in a project's live status.</summary>
[MessageContract]
public class BeginResourceEventsSessionCommand(
    SpaceId spaceId,
    ProjectId projectId,
    DeploymentEnvironmentId environmentId,
    TenantId? tenantId,
    MachineId machineId,
    string desiredOrKubernetesMonitoredResourceId) : ICommand<BeginResourceEventsSessionCommand, BeginResourceEventsSessionResponse>, ISpaceScoped
{
    [Required] public SpaceId SpaceId { get; private set; } = spaceId;
    [Required] public ProjectId ProjectId { get; private set; } = projectId;
    [Required] public DeploymentEnvironmentId EnvironmentId { get; private set; } = environmentId;
    [Optional] public TenantId? TenantId { get; private set; } = tenantId;
    [Required] public MachineId MachineId { get; private set; } = machineId;

    /// <summary>The id of a desired resource, or of a child resource the monitor reported.</summary>
    [Required] public string DesiredOrKubernetesMonitoredResourceId { get; private set; } = desiredOrKubernetesMonitoredResourceId;
}
