/*
 * Rebuilds the stored desired resources for an ArgoCD application after a bus message reports that
 * the application changed. The NServiceBus entry point forwards to the token-based handler, which
 * loads the application and walks its project, environment and tenant scopes. For each scope it
 * gets or creates an application instance and upserts one desired resource per entry in the
 * manifest's status resources. It then deletes the applied and desired records still stored for
 * this application source but no longer listed, and bumps the instance's last-updated time. Scopes
 * without a project or environment are skipped, as are instances that are being deleted.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NServiceBus;
using Octopus.Core.Features.Kubernetes.ArgoCD.MessageContracts;
using Octopus.Core.Infrastructure.ServiceBus;
using Octopus.Core.Model.Kubernetes.ArgoCD;
using Octopus.Core.Persistence;
using Octopus.Observability.MessageContracts.Features.Kubernetes;
using Octopus.Observability.Models;
using Octopus.Observability.Persistence.Repositories;
using Octopus.Server.Extensibility.Mediator;
using Octopus.Server.MessageContracts.Features.Kubernetes.ArgoCD;
using Octopus.Server.MessageContracts.Features.Kubernetes.KubernetesTinyTypes;
using Serilog;

namespace Octopus.Observability.Features.LiveStatus.Rules.WhenAnArgoCDApplicationChanges
{
    [Endpoint("MessageBusEndpoint")]
    public class UpdateArgoCDResourcesOnApplicationChange : IEventuallyHandleEvent<ArgoCDApplicationModifiedEventV1>, IHandleMessages<ArgoCDApplicationModifiedEventV1>
    {
        readonly IArgoCDDesiredResourceRepository argoCDDesiredResourceRepository;
        readonly AppliedKubernetesMonitoredResourceRepository appliedResourceRepository;
        readonly ApplicationInstanceRepository applicationInstanceRepository;
        readonly IReadOnlyDocumentStore<ArgoCDApplication, ArgoCDApplicationId> applicationDocumentStore;
        readonly ILogger logger;

        public UpdateArgoCDResourcesOnApplicationChange(
            IArgoCDDesiredResourceRepository argoCDDesiredResourceRepository,
            AppliedKubernetesMonitoredResourceRepository appliedResourceRepository,
            ApplicationInstanceRepository applicationInstanceRepository,
            IReadOnlyDocumentStore<ArgoCDApplication, ArgoCDApplicationId> applicationDocumentStore,
            ILogger logger)
        {
            this.argoCDDesiredResourceRepository = argoCDDesiredResourceRepository;
            this.appliedResourceRepository = appliedResourceRepository;
            this.applicationInstanceRepository = applicationInstanceRepository;
            this.applicationDocumentStore = applicationDocumentStore;
            this.logger = logger;
        }

        /// <summary>
        /// Uses the message context's cancellation token so both handler interfaces share one
        /// implementation.
        /// </summary>
        public Task Handle(ArgoCDApplicationModifiedEventV1 message, IMessageHandlerContext context)
            => Handle(message, context.CancellationToken);

        public async Task Handle(ArgoCDApplicationModifiedEventV1 e, CancellationToken cancellationToken)
        {
            // A missing application is logged at verbose level and the message completes without
            // error.
            var application = await applicationDocumentStore.ForSpace(e.SpaceId).GetOrNullAsync(e.ApplicationId, cancellationToken);

            if (application is null)
            {
                logger.Verbose("Failed to find application with id {Id}", e.ApplicationId);
                return;
            }
            
            var knownScopes = application.GetApplicationScopingIds();
            // With no scopes there is no application instance to attach resources to, so nothing
            // is done.
            if (knownScopes.Length == 0)
            {
                logger.Verbose("Application {Id} isn't scoped to a project and/or an environment", e.ApplicationId);
                return;
            }

            foreach (var (projectId, deploymentEnvironmentId, tenantId) in knownScopes)
            {
                // Only project and environment are checked, so tenant is passed on as-is and may
                // be null.
                if(projectId == null || deploymentEnvironmentId == null)
                {
                    logger.Verbose("Application {Id} isn't scoped to a project and/or an environment", e.ApplicationId);
                    continue;
                }
                
                var applicationInstance = await applicationInstanceRepository.GetOrCreateImmediately(application.SpaceId, projectId, tenantId, deploymentEnvironmentId, cancellationToken);
                // Instances being torn down are skipped, so no resources are upserted under them.
                if (applicationInstance.IsDeleting)
                    continue;

                // The manifest is parsed again for each scope, although its result does not depend
                // on the scope.
                var applicationDefinition = application.ParseApplicationManifest();

                var currentDesiredResourceIds = new List<DesiredResourceId>();
                foreach (var resource in applicationDefinition.Status.Resources)
                {
                    // Each listed resource is upserted before the lookup below, so the stored set
                    // includes them all and the diff removes only records the manifest no longer
                    // lists.
                    var r = await argoCDDesiredResourceRepository.UpsertImmediately(
                        resource.Name.ToKubernetesResourceName(),
                        resource.Namespace.ToKubernetesNamespace(),
                        new GroupVersionKind(resource.Group, resource.Version, resource.Kind),
                        applicationInstance.Id,
                        application.Id.ToResourceSourceId(),
                        null,
                        cancellationToken);
                    currentDesiredResourceIds.Add(r.Id);
                }

                // Only records stored for this instance and this application's source id are
                // considered, so resources from other sources survive.
                var existingResources = await argoCDDesiredResourceRepository.GetForResourceSource(applicationInstance.Id, application.Id.ToResourceSourceId(), cancellationToken);
                // Example: if the stored ids are A, B and C and the manifest produced A and C,
                // only B is removed.
                var removed = existingResources.Where(r => !currentDesiredResourceIds.Contains(r.Id));
                var removedDesiredResourceIds = removed.Select(r => r.Id).ToList();
                // Applied records linked to the removed desired ids are deleted first, then the
                // desired records themselves.
                await appliedResourceRepository.DeleteImmediately(applicationInstance.Id, removedDesiredResourceIds, cancellationToken);
                await argoCDDesiredResourceRepository.DeleteImmediately(applicationInstance.Id, removedDesiredResourceIds, cancellationToken);
                // The timestamp is bumped even when no resources were removed.
                await applicationInstanceRepository.BumpLastUpdatedTime(applicationInstance.Id, cancellationToken);
            }
        }
    }
}
