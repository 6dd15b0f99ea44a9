/*
 * Command that updates live status for one Argo CD application, identified by the gateway's gRPC
 * client id and the application's Guid. Present, missing and child resources arrive in separate
 * collections. Its response type carries no data.
 */
using System.ComponentModel.DataAnnotations;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Grpc;

namespace Octopus.Observability.MessageContracts.Features.Kubernetes;

[MessageContract]
public class UpdateArgoCDLiveStatusResourcesCommand : ICommand<UpdateArgoCDLiveStatusResourcesCommand, UpdateArgoCDLiveStatusResourcesResponse>
{
    /// <summary>
    /// Leaves the id and collections unset until assigned.
    /// </summary>
    protected UpdateArgoCDLiveStatusResourcesCommand()
    {
    }

    public UpdateArgoCDLiveStatusResourcesCommand(GrpcClientId gatewayClientId, Guid argoCDApplicationUid, ICollection<ArgoCDApplicationPresentResourceResource> presentResources,
        ICollection<ArgoCDApplicationMissingResourceResource> missingResources, ICollection<ArgoCDApplicationChildResourceResource> childResources)
    {
        GatewayClientId = gatewayClientId;
        ArgoCDApplicationUid = argoCDApplicationUid;
        PresentResources = presentResources;
        MissingResources = missingResources;
        ChildResources = childResources;
    }

    [Required] public GrpcClientId GatewayClientId { get; set; }

    /// <summary>
    /// Required never rejects a non-nullable Guid, so Guid.Empty passes validation and callers must
    /// supply a real uid.
    /// </summary>
    [Required] public Guid ArgoCDApplicationUid { get; set; }

    [Required] public ICollection<ArgoCDApplicationPresentResourceResource> PresentResources { get; set; }

    [Required] public ICollection<ArgoCDApplicationMissingResourceResource> MissingResources { get; set; }
    
    [Required] public ICollection<ArgoCDApplicationChildResourceResource> ChildResources { get; set; }
}
