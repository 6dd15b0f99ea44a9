/*
 * Reply wrapping one KubernetesLiveStatusDetailedResource; the public constructor sets it, while
 * the protected one leaves it null.
 */
using System.ComponentModel.DataAnnotations;
using Octopus.Server.MessageContracts;

namespace Octopus.Observability.MessageContracts.Features.Kubernetes;

[MessageContract]
public class GetResourceResponse
{
    public GetResourceResponse(KubernetesLiveStatusDetailedResource resource)
    {
        Resource = resource;
    }
    protected GetResourceResponse()
    {
    }

    [Required]
    public KubernetesLiveStatusDetailedResource Resource { get; private set; }
}
