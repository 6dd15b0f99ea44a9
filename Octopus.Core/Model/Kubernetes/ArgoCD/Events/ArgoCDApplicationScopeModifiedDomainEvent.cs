using System.Collections.Generic;
using Octopus.Core.Infrastructure.DomainEvents;
using Octopus.Server.MessageContracts.Features.Kubernetes.ArgoCD;

namespace Octopus.Core.Model.Kubernetes.ArgoCD.Events;

/// <summary>The scopes of an Argo CD application's sources changed: those it no longer serves are named.</summary>
public class ArgoCDApplicationScopeModifiedDomainEvent(ArgoCDApplication application, IReadOnlyCollection<ArgoCDApplicationScopingIds> outOfScopeIds) : DomainEvent
{
    public ArgoCDApplication Application { get; } = application;
    public IReadOnlyCollection<ArgoCDApplicationScopingIds> OutOfScopeIds { get; } = outOfScopeIds;
}
