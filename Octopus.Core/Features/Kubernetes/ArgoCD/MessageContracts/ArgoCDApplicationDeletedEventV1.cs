using Octopus.Core.Model.Kubernetes.ArgoCD;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.Kubernetes.ArgoCD;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Core.Features.Kubernetes.ArgoCD.MessageContracts;

/// <summary>An Argo CD application was deleted; it carries the application, whose document may be gone.</summary>
public class ArgoCDApplicationDeletedEventV1(SpaceId spaceId, ArgoCDApplicationId applicationId, ArgoCDApplication application) : IEvent
{
    public SpaceId SpaceId { get; } = spaceId;
    public ArgoCDApplicationId ApplicationId { get; } = applicationId;
    public ArgoCDApplication Application { get; } = application;
}
