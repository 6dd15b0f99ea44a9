/*
 * Command that submits a desired Kubernetes manifest for a project deployed to an environment on a
 * machine, within a space and at a given timestamp. Deployment, tenant and namespace are optional
 * and are set after construction. The response reports a result and, optionally, the updated
 * resource.
 */
using System.ComponentModel.DataAnnotations;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Attributes;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Kubernetes.KubernetesTinyTypes;
using Octopus.Server.MessageContracts.Features.Machines;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Server.MessageContracts.Features.Tenants;

namespace Octopus.Observability.MessageContracts.Features.Kubernetes;

[MessageContract]
public class UpdateDesiredResourceCommand : ICommand<UpdateDesiredResourceCommand, UpdateDesiredResourceResponse>
{
    protected UpdateDesiredResourceCommand()
    {
    }

    public UpdateDesiredResourceCommand(SpaceId spaceId, ProjectId projectId, DeploymentEnvironmentId environmentId, MachineId machineId, DateTimeOffset timestamp, ManifestWithSensitiveValues manifest)
    {
        SpaceId = spaceId;
        EnvironmentId = environmentId;
        ProjectId = projectId;
        Timestamp = timestamp;
        Manifest = manifest;
        MachineId = machineId;
    }

    /// <summary>
    /// Not set by the constructor; assign it, TenantId and KubernetesNamespace through an
    /// initializer when they apply.
    /// </summary>
    [Optional] public DeploymentId? DeploymentId { get; set; }

    [Required] public SpaceId SpaceId { get; set; }

    [Required] public DeploymentEnvironmentId EnvironmentId { get; set; }

    [Required] public ProjectId ProjectId { get; set; }

    [Required] public MachineId MachineId { get; set; }

    /// <summary>
    /// Required never rejects a DateTimeOffset, so a default value passes validation.
    /// </summary>
    [Required] public DateTimeOffset Timestamp { get; set; }

    [Optional] public TenantId? TenantId { get; set; }

    /// <summary>
    /// The null! initializer only silences nullable warnings; the protected constructor leaves
    /// Manifest null.
    /// </summary>
    [Required] public ManifestWithSensitiveValues Manifest { get; set; } = null!;
    
    [Optional] public string? KubernetesNamespace { get; set; }
}
