/*
 * Reacts to an ArgoCD application being deleted by passing the application's space, id and scoping
 * ids to IArgoCDLiveResourceDeleter. That deleter strips the application's records from each
 * matching instance but keeps the instances.
 */
using Octopus.Core.Infrastructure.DomainEvents;
using Octopus.Core.Model.Kubernetes.ArgoCD.Events;

namespace Octopus.Observability.Features.LiveStatus.Rules.WhenADeletionHappens
{
    public class ForAnArgoCDApplicationDeleteAllResources : IHandleDomainEvent<ArgoCDApplicationDeletedDomainEvent>
    {
        private readonly IArgoCDLiveResourceDeleter argoCDLiveResourceDeleter;

        public ForAnArgoCDApplicationDeleteAllResources(IArgoCDLiveResourceDeleter argoCDLiveResourceDeleter)
        {
            this.argoCDLiveResourceDeleter = argoCDLiveResourceDeleter;
        }

        public async Task Handle(ArgoCDApplicationDeletedDomainEvent domainEvent, CancellationToken cancellationToken)
        {
            var application = domainEvent.Application;
            // The scopings are read from the application object carried on the event, not fetched
            // again. They decide which instances the deleter visits.
            var scopingIds = application.GetApplicationScopingIds();

            await argoCDLiveResourceDeleter.DeleteResourcesForApplication(application.SpaceId, application.Id, scopingIds, cancellationToken);
        }
    }
}
