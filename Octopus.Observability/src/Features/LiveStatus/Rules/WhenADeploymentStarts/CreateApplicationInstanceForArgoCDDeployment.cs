/*
 * Reacts to a deployment being queued by making sure an application instance exists for its space,
 * project, tenant and environment, but only when the deployment's process has at least one enabled
 * Argo CD update action. The deployment and then its process are loaded from document stores. A
 * missing record at either step, or a process without those actions, ends handling with a debug
 * log. Any exception is logged as an error and not rethrown.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Features.Kubernetes.ArgoCD;
using Octopus.Core.Infrastructure.ServiceBus;
using Octopus.Core.Model.Projects;
using Octopus.Core.Persistence;
using Octopus.Observability.Persistence.Repositories;
using Octopus.Server.Extensibility.Mediator;
using Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;
using NServiceBus;
using Serilog;

namespace Octopus.Observability.Features.LiveStatus.Rules.WhenADeploymentStarts
{
    [Endpoint("MessageBusEndpoint")]
    public class CreateApplicationInstanceForArgoCDDeployment : IEventuallyHandleEvent<DeploymentEvent>
    {
        /// <summary>
        /// A process qualifies if any one resolved enabled action has one of these types; matching
        /// is exact string equality.
        /// </summary>
        static readonly string[] RequiredActionTypes =
        {
            ArgoCDActionNames.UpdateArgoCDApplicationImageTags,
            ArgoCDActionNames.UpdateArgoCDApplicationManifests,
            ArgoCDActionNames.UpdateArgoCDAppsFromTemplate,
            ArgoCDActionNames.UpdateArgoCDAppImages
        };

        readonly IDocumentStore<Deployment, DeploymentId> deploymentDocumentStore;
        readonly IDocumentStore<DeploymentProcess, DeploymentProcessIdentifier> deploymentProcessDocumentStore;
        readonly ApplicationInstanceRepository applicationInstanceRepository;
        readonly ILogger logger;

        public CreateApplicationInstanceForArgoCDDeployment(
            IDocumentStore<Deployment, DeploymentId> deploymentDocumentStore,
            IDocumentStore<DeploymentProcess, DeploymentProcessIdentifier> deploymentProcessDocumentStore,
            ApplicationInstanceRepository applicationInstanceRepository,
            ILogger logger)
        {
            this.deploymentDocumentStore = deploymentDocumentStore;
            this.deploymentProcessDocumentStore = deploymentProcessDocumentStore;
            this.applicationInstanceRepository = applicationInstanceRepository;
            this.logger = logger;
        }

        /// <summary>
        /// Every event type other than Queued returns immediately, before any store is read.
        /// </summary>
        public async Task Handle(DeploymentEvent e, CancellationToken cancellationToken)
        {
            if (e.EventType != DeploymentEventType.Queued)
                return;

            // The catch covers the lookups and the creation alike, so a failure is logged and the
            // handler still returns normally.
            try
            {
                var deployment = await deploymentDocumentStore.GetOrNullAsync(e.DeploymentId, cancellationToken);
                if (deployment == null)
                {
                    logger.Debug("Deployment {DeploymentId} not found when checking for ArgoCD deployment", e.DeploymentId);
                    return;
                }

                // The deployment holds a process id that must be wrapped in
                // DeploymentProcessDatabaseId to key the process store.
                var deploymentProcessEntityId = new DeploymentProcessDatabaseId(deployment.DeploymentProcessId);
                var deploymentProcess = await deploymentProcessDocumentStore.GetOrNullAsync(deploymentProcessEntityId, cancellationToken);
                if (deploymentProcess == null)
                {
                    logger.Debug("DeploymentProcess {DeploymentProcessId} not found for deployment {DeploymentId}", deployment.DeploymentProcessId, e.DeploymentId);
                    return;
                }

                // Disabled actions are excluded by GetAllResolvedEnabledActions, so a process
                // whose only Argo CD steps are disabled is skipped.
                var hasArgoCDActions = deploymentProcess.GetAllResolvedEnabledActions().Any(action => RequiredActionTypes.Contains(action.ActionType));

                if (!hasArgoCDActions)
                {
                    logger.Debug("Deployment {DeploymentId} does not contain ArgoCD ImageUpdate actions, skipping application instance creation", e.DeploymentId);
                    return;
                }

                logger.Debug("Creating application instance for ArgoCD deployment {DeploymentId} for project {ProjectId}", e.DeploymentId, deployment.ProjectId);

                // Parameter order here is space, project, tenant, environment, unlike the
                // repository's Get and TryGet, which take the environment before the tenant.
                await applicationInstanceRepository.GetOrCreateImmediately(
                    deployment.SpaceId, deployment.ProjectId, deployment.TenantId, deployment.EnvironmentId, cancellationToken);
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Error occurred while processing deployment event {DeploymentId} for ArgoCD application instance creation", e.DeploymentId);
            }
        }
    }
}
