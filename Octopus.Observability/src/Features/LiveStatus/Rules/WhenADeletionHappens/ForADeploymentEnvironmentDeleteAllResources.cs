/*
 * Handles the deletion of a deployment environment by deleting the application instances the
 * repository returns for that environment in the event's space. Each instance goes to the
 * cascading deleter, which removes it with all its desired and monitored resources.
 */
using Octopus.Core.Infrastructure.DomainEvents;
using Octopus.Core.Model.Environments.Events;
using Octopus.Observability.Persistence.Repositories;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Tenants;

namespace Octopus.Observability.Features.LiveStatus.Rules.WhenADeletionHappens
{
    public class ForADeploymentEnvironmentDeleteAllResources : IHandleDomainEvent<DeploymentEnvironmentDeletedDomainEvent>
    {
        private readonly ApplicationInstanceRepository appInstanceRepository;
        private readonly ICascadeDeleteApplicationInstances applicationInstanceDeleter;

        public ForADeploymentEnvironmentDeleteAllResources(ApplicationInstanceRepository appInstanceRepository, ICascadeDeleteApplicationInstances applicationInstanceDeleter)
        {
            this.appInstanceRepository = appInstanceRepository;
            this.applicationInstanceDeleter = applicationInstanceDeleter;
        }

        public async Task Handle(DeploymentEnvironmentDeletedDomainEvent domainEvent, CancellationToken cancellationToken)
        {
            // Only the environment list holds a value. The project and tenant lists are passed
            // empty, so the query gets just the space and this environment.
            var matchingInstances = await appInstanceRepository.GetMany(domainEvent.SpaceId, new List<ProjectId>(), new List<DeploymentEnvironmentId> { domainEvent.DeploymentEnvironmentId }, new List<TenantId>(), cancellationToken);

            foreach (var instance in matchingInstances)
            {
                // Instances are deleted one at a time, each awaited before the next. An exception
                // stops the loop and leaves the remaining instances untouched.
                await applicationInstanceDeleter.DeleteInstanceWithId(instance.Id, cancellationToken);
            }
        }
    }
}
