/*
 * Announces that an Argo CD application was added or changed, carrying only its space and id, so a
 * handler must read the application itself.
 */
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.Kubernetes.ArgoCD;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Core.Features.Kubernetes.ArgoCD.MessageContracts;

/// <summary>An Argo CD application was added or changed.</summary>
public class ArgoCDApplicationModifiedEventV1(SpaceId spaceId, ArgoCDApplicationId applicationId) : IEvent
{
    public SpaceId SpaceId { get; } = spaceId;
    public ArgoCDApplicationId ApplicationId { get; } = applicationId;
}
