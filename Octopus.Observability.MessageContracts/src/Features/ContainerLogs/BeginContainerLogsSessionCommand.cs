using System.ComponentModel.DataAnnotations;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Attributes;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Machines;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Server.MessageContracts.Features.Tenants;

namespace Octopus.Observability.MessageContracts.Features.ContainerLogs;

/// <summary>Starts a session that fetches the logs of a pod's container in a project's live status.</summary>
[MessageContract]
public class BeginContainerLogsSessionCommand(
    SpaceId spaceId,
    ProjectId projectId,
    DeploymentEnvironmentId environmentId,
    TenantId? tenantId,
    MachineId machineId,
    string desiredOrKubernetesMonitoredResourceId,
    string podName,
    string containerName,
    bool showPreviousContainer) : ICommand<BeginContainerLogsSessionCommand, BeginContainerLogsSessionResponse>, ISpaceScoped
{
    [Required] public SpaceId SpaceId { get; private set; } = spaceId;
    [Required] public ProjectId ProjectId { get; private set; } = projectId;
    [Required] public DeploymentEnvironmentId EnvironmentId { get; private set; } = environmentId;
    [Optional] public TenantId? TenantId { get; private set; } = tenantId;
    [Required] public MachineId MachineId { get; private set; } = machineId;

    /// <summary>The id of the pod's desired resource, or of the pod as a child resource the monitor reported.</summary>
    [Required] public string DesiredOrKubernetesMonitoredResourceId { get; private set; } = desiredOrKubernetesMonitoredResourceId;
    [Required] public string PodName { get; private set; } = podName;
    [Required] public string ContainerName { get; private set; } = containerName;

    /// <summary>The logs of the container's last terminated instance rather than the running one.</summary>
    [Required] public bool ShowPreviousContainer { get; private set; } = showPreviousContainer;
}
