/*
 * Message contract for a monitor's report that child resources have left its cluster. The command
 * names the application instance and machine and lists the removed resources by key. The paired
 * response is empty.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.Machines;

namespace Octopus.Observability.MessageContracts.Features.Kubernetes;

/// <summary>A monitor reports child resources gone from its cluster.</summary>
[MessageContract]
public class DeleteChildKubernetesMonitoredResourcesCommand(ApplicationInstanceId applicationInstanceId, MachineId machineId, ICollection<ResourceKey> resourceKeys)
    : ICommand<DeleteChildKubernetesMonitoredResourcesCommand, DeleteChildKubernetesMonitoredResourcesResponse>
{
    [Required] public ApplicationInstanceId ApplicationInstanceId { get; set; } = applicationInstanceId;
    [Required] public MachineId MachineId { get; set; } = machineId;
    /// <summary>
    /// Each key holds name, namespace, group and kind, as the ResourceKey extension builds them
    /// from a reported child. The version is left out. Required is met by an empty collection.
    /// </summary>
    [Required] public ICollection<ResourceKey> ResourceKeys { get; set; } = resourceKeys;
}

/// <summary>
/// Carries nothing; returning it is the whole answer.
/// </summary>
[MessageContract]
public class DeleteChildKubernetesMonitoredResourcesResponse
{
}
