/*
 * Marks an application instance as updated when an Argo CD application tied to it is modified or
 * deleted. Both events pick the application's first source that names a project and an
 * environment. That source's tenant, which may be absent, and the application's space are then
 * used to find the instance. An existing instance has its last-updated time bumped and its cached
 * status evicted, and no instance is created when none exists.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Infrastructure.ServiceBus;
using Octopus.Core.Features.Kubernetes.ArgoCD.MessageContracts;
using Octopus.Core.Model.Kubernetes.ArgoCD;
using Octopus.Core.Persistence;
using Octopus.Observability.Features.Caching;
using Octopus.Observability.Persistence.Repositories;
using Octopus.Server.Extensibility.Mediator;
using Octopus.Server.MessageContracts.Features.Kubernetes.ArgoCD;
using NServiceBus;

namespace Octopus.Observability.Features.LiveStatus.Rules.WhenAnArgoCDApplicationChanges
{
    [Endpoint("MessageBusEndpoint")]
    public class UpdateApplicationInstanceLastUpdated :
        IEventuallyHandleEvent<ArgoCDApplicationModifiedEventV1>,
        IEventuallyHandleEvent<ArgoCDApplicationDeletedEventV1>
    {
        readonly ApplicationInstanceRepository applicationInstanceRepository;
        readonly IReadOnlyDocumentStore<ArgoCDApplication, ArgoCDApplicationId> applicationDocumentStore;
        readonly ApplicationInstanceStatusCache applicationInstanceStatusCache;

        public UpdateApplicationInstanceLastUpdated(
            ApplicationInstanceRepository applicationInstanceRepository,
            ApplicationInstanceStatusCache applicationInstanceStatusCache,
            IReadOnlyDocumentStore<ArgoCDApplication, ArgoCDApplicationId> applicationDocumentStore)
        {
            this.applicationInstanceRepository = applicationInstanceRepository;
            this.applicationDocumentStore = applicationDocumentStore;
            this.applicationInstanceStatusCache = applicationInstanceStatusCache;
        }

        /// <summary>
        /// The modified event is resolved by id, so the application is re-read from the store
        /// scoped to the event's space; if it is no longer there, the event is ignored.
        /// </summary>
        public async Task Handle(ArgoCDApplicationModifiedEventV1 e, CancellationToken cancellationToken)
        {
            var application = await applicationDocumentStore.ForSpace(e.SpaceId).GetOrNullAsync(e.ApplicationId, cancellationToken);
            if (application == null)
                return;

            // Only the first qualifying source counts, so other sources that name different
            // projects or environments cause no update.
            var applicationSource = application.ApplicationSources.FirstOrDefault(a => a.ProjectId != null && a.EnvironmentId != null);
            if (applicationSource == null || applicationSource.ProjectId == null || applicationSource.EnvironmentId == null)
                return;

            await TryUpdateApplicationInstanceLastUpdated(application.SpaceId, applicationSource.ProjectId, applicationSource.EnvironmentId, applicationSource.TenantId, cancellationToken);
        }

        /// <summary>
        /// The deleted event carries the application itself, and this handler reads the sources
        /// from the event instead of the store.
        /// </summary>
        public async Task Handle(ArgoCDApplicationDeletedEventV1 e, CancellationToken cancellationToken)
        {
            var applicationSource = e.Application.ApplicationSources.FirstOrDefault(a => a.ProjectId != null && a.EnvironmentId != null);
            if (applicationSource == null || applicationSource.ProjectId == null || applicationSource.EnvironmentId == null)
                return;

            await TryUpdateApplicationInstanceLastUpdated(e.Application.SpaceId, applicationSource.ProjectId, applicationSource.EnvironmentId, applicationSource.TenantId, cancellationToken);
        }

        /// <summary>
        /// Does nothing when no instance matches the four identifiers.
        /// </summary>
        async Task TryUpdateApplicationInstanceLastUpdated(Server.MessageContracts.Features.Spaces.SpaceId spaceId,
                                                           Server.MessageContracts.Features.Projects.ProjectId projectId,
                                                           Server.MessageContracts.Features.DeploymentEnvironments.DeploymentEnvironmentId environmentId,
                                                           Server.MessageContracts.Features.Tenants.TenantId tenantId,
                                                           CancellationToken cancellationToken)
        {
            var applicationInstance = await applicationInstanceRepository.TryGet(spaceId, projectId, environmentId, tenantId, cancellationToken);
            if (applicationInstance == null)
                return;

            // The cached status is evicted after the bump and is keyed by the instance id alone.
            await applicationInstanceRepository.BumpLastUpdatedTime(applicationInstance.Id, cancellationToken);
            applicationInstanceStatusCache.Remove(applicationInstance.Id);
        }
    }
}
