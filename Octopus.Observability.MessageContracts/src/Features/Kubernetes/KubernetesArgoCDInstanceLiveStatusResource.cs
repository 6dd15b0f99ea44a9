/*
 * Live status for one Argo CD instance: its gateway id, a status string and the top-level
 * resources, each of which may hold further KubernetesLiveStatusResource children.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Octopus.Server.MessageContracts.Features.Kubernetes.ArgoCD;

namespace Octopus.Observability.MessageContracts.Features.Kubernetes;

public class KubernetesArgoCDInstanceLiveStatusResource
{
    protected KubernetesArgoCDInstanceLiveStatusResource() {}
    
    /// <summary>
    /// The resource collection is stored by reference, not copied; Status is free text with no
    /// check beyond Required.
    /// </summary>
    public KubernetesArgoCDInstanceLiveStatusResource(ArgoCDGatewayId instanceId, string status, IReadOnlyCollection<KubernetesLiveStatusResource> resources)
    {
        InstanceId = instanceId;
        Resources = resources;
        Status = status;
    }
    
    [Required]
    public ArgoCDGatewayId InstanceId { get; private set; }
    
    [Required]
    public string Status { get; private set; }
    
    [Required]
    public IReadOnlyCollection<KubernetesLiveStatusResource> Resources { get; private set; }
}
