/*
 * Handles a project deletion by finding the application instances recorded for that project in its
 * space and removing each one through the cascading deleter. The cascading deleter clears the
 * instance's desired and monitored resources as well as the instance itself.
 */
using Octopus.Core.Infrastructure.DomainEvents;
using Octopus.Core.Model.Projects.Events;
using Octopus.Observability.Persistence.Repositories;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Tenants;

namespace Octopus.Observability.Features.LiveStatus.Rules.WhenADeletionHappens
{
    public class ForAProjectDeleteAllResources : IHandleDomainEvent<ProjectDeletedDomainEvent>
    {
        private readonly ApplicationInstanceRepository appInstanceRepository;
        private readonly ICascadeDeleteApplicationInstances applicationInstanceDeleter;

        public ForAProjectDeleteAllResources(ApplicationInstanceRepository appInstanceRepository, ICascadeDeleteApplicationInstances applicationInstanceDeleter)
        {
            this.appInstanceRepository = appInstanceRepository;
            this.applicationInstanceDeleter = applicationInstanceDeleter;
        }

        public async Task Handle(ProjectDeletedDomainEvent domainEvent, CancellationToken cancellationToken)
        {
            // The project id on the event is converted with ToProjectId to the id type GetMany
            // takes. The space comes from the same project object, and the environment and tenant
            // lists are left empty.
            var matchingInstances = await appInstanceRepository.GetMany(domainEvent.Project.SpaceId, new List<ProjectId> { domainEvent.Project.Id.ToProjectId() }, new List<DeploymentEnvironmentId>(), new List<TenantId>(), cancellationToken);

            foreach (var instance in matchingInstances)
            {
                // The deletes are sequential, and an exception from any one ends the loop, so
                // later instances stay.
                await applicationInstanceDeleter.DeleteInstanceWithId(instance.Id, cancellationToken);
            }
        }
    }
}
