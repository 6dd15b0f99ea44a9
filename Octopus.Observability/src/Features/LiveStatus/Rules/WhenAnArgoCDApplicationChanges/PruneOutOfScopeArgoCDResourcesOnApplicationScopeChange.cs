/*
 * Handles an in-process domain event saying an ArgoCD application's scope changed, passing the
 * application's space, its id and the event's out-of-scope ids to the live resource deleter. The
 * deleter then removes the resources tied to scopes the application no longer covers. The handler
 * holds no state beyond the injected deleter.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Infrastructure.DomainEvents;
using Octopus.Core.Model.Kubernetes.ArgoCD.Events;
using Octopus.Observability.Features.LiveStatus.Rules.WhenADeletionHappens;

namespace Octopus.Observability.Features.LiveStatus.Rules.WhenAnArgoCDApplicationChanges
{
    public class PruneOutOfScopeArgoCDResourcesOnApplicationScopeChange : IHandleDomainEvent<ArgoCDApplicationScopeModifiedDomainEvent>
    {
        readonly IArgoCDLiveResourceDeleter argoCDLiveResourceDeleter;

        public PruneOutOfScopeArgoCDResourcesOnApplicationScopeChange(IArgoCDLiveResourceDeleter argoCDLiveResourceDeleter)
        {
            this.argoCDLiveResourceDeleter = argoCDLiveResourceDeleter;
        }

        public async Task Handle(ArgoCDApplicationScopeModifiedDomainEvent domainEvent, CancellationToken cancellationToken)
        {
            var application = domainEvent.Application;
            var outOfScopeIds = domainEvent.OutOfScopeIds;

            await argoCDLiveResourceDeleter.DeleteResourcesForApplication(domainEvent.Application.SpaceId, application.Id, outOfScopeIds, cancellationToken);
        }
    }
}
