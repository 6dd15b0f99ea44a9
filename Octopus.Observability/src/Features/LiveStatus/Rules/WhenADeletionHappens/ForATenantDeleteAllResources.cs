/*
 * Handles a tenant deletion by looking up the application instances tied to that tenant in the
 * event's space and passing each to the cascading deleter. The cascading deleter removes the
 * instance and every desired and monitored resource under it.
 */
using Octopus.Core.Infrastructure.DomainEvents;
using Octopus.Core.Model.Tenants.Events;
using Octopus.Observability.Persistence.Repositories;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Tenants;

namespace Octopus.Observability.Features.LiveStatus.Rules.WhenADeletionHappens
{
    public class ForATenantDeleteAllResources : IHandleDomainEvent<TenantDeletedDomainEvent>
    {
        private readonly ApplicationInstanceRepository appInstanceRepository;
        private readonly ICascadeDeleteApplicationInstances applicationInstanceDeleter;

        public ForATenantDeleteAllResources(ApplicationInstanceRepository appInstanceRepository, ICascadeDeleteApplicationInstances applicationInstanceDeleter)
        {
            this.appInstanceRepository = appInstanceRepository;
            this.applicationInstanceDeleter = applicationInstanceDeleter;
        }

        public async Task Handle(TenantDeletedDomainEvent domainEvent, CancellationToken cancellationToken)
        {
            // The tenant list carries the single deleted tenant, while the project and environment
            // lists stay empty.
            var matchingInstances = await appInstanceRepository.GetMany(domainEvent.SpaceId, new List<ProjectId>(), new List<DeploymentEnvironmentId>(), new List<TenantId> { domainEvent.TenantId }, cancellationToken);

            foreach (var instance in matchingInstances)
            {
                // Deletion runs per instance in sequence. A failure partway leaves the instances
                // after it in place.
                await applicationInstanceDeleter.DeleteInstanceWithId(instance.Id, cancellationToken);
            }
        }
    }
}
