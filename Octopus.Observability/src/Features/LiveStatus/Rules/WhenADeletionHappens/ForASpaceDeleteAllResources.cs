/*
 * Handles a space deletion by fetching the application instances the repository returns for that
 * space and deleting each through the cascading deleter. Each instance is removed along with its
 * desired and monitored resources.
 */
using Octopus.Core.Features.Spaces.Events;
using Octopus.Core.Infrastructure.DomainEvents;
using Octopus.Observability.Persistence.Repositories;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Tenants;

namespace Octopus.Observability.Features.LiveStatus.Rules.WhenADeletionHappens
{
    public class ForASpaceDeleteAllResources : IHandleDomainEvent<SpaceDeletedDomainEvent>
    {
        private readonly ApplicationInstanceRepository appInstanceRepository;
        private readonly ICascadeDeleteApplicationInstances applicationInstanceDeleter;

        public ForASpaceDeleteAllResources(ApplicationInstanceRepository appInstanceRepository, ICascadeDeleteApplicationInstances applicationInstanceDeleter)
        {
            this.appInstanceRepository = appInstanceRepository;
            this.applicationInstanceDeleter = applicationInstanceDeleter;
        }

        public async Task Handle(SpaceDeletedDomainEvent domainEvent, CancellationToken cancellationToken)
        {
            // All three filter lists are empty, so the only thing the query is given is the space
            // id.
            var matchingInstances = await appInstanceRepository.GetMany(domainEvent.SpaceId, new List<ProjectId>(), new List<DeploymentEnvironmentId>(), new List<TenantId>(), cancellationToken);

            foreach (var instance in matchingInstances)
            {
                // Each delete is awaited before the next starts. If one throws, the rest of the
                // space's instances are not reached.
                await applicationInstanceDeleter.DeleteInstanceWithId(instance.Id, cancellationToken);
            }
        }
    }
}
