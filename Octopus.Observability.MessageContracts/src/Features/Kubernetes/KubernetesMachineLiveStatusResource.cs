/*
 * Live status for one machine, the same shape as the Argo CD instance contract but keyed by
 * MachineId; GetLiveStatusResponse carries a collection of these.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Octopus.Server.MessageContracts.Features.Machines;

namespace Octopus.Observability.MessageContracts.Features.Kubernetes;

public class KubernetesMachineLiveStatusResource
{
    protected KubernetesMachineLiveStatusResource()
    {
    }

    /// <summary>
    /// Resources holds the roots of each resource tree and is kept by reference, so later changes
    /// by the caller show through.
    /// </summary>
    public KubernetesMachineLiveStatusResource(MachineId machineId, string status, IReadOnlyCollection<KubernetesLiveStatusResource> resources)
    {
        MachineId = machineId;
        Resources = resources;
        Status = status;
    }
    
    [Required]
    public MachineId MachineId { get; private set; }
    
    [Required]
    public string Status { get; private set; }
    
    [Required]
    public IReadOnlyCollection<KubernetesLiveStatusResource> Resources { get; private set; }
}
