using Octopus.Core.Infrastructure.DomainEvents;

namespace Octopus.Core.Model.Kubernetes.ArgoCD.Events;

/// <summary>An Argo CD application was deleted.</summary>
public class ArgoCDApplicationDeletedDomainEvent(ArgoCDApplication application) : DomainEvent
{
    public ArgoCDApplication Application { get; } = application;
}
