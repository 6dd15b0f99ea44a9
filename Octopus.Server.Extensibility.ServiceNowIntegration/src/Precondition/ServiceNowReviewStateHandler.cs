/*
 * Listens on the message bus endpoint for deployment and runbook run events. Both handlers follow
 * one sequence: filter on event type, load the record by id, warn and stop if it is gone, then
 * call Complete. A ServerTaskApprovalMissingException from the completer becomes a warning, so
 * that event does not fail. Any other exception, such as an unknown connection or a client
 * failure, passes through.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Features.Runbooks.MessageContracts;
using Octopus.Core.Infrastructure.ServiceBus;
using Octopus.Core.Model.Projects;
using Octopus.Core.Persistence;
using Octopus.Diagnostics;
using Octopus.Server.Extensibility.ITSM.Core;
using Octopus.Server.Extensibility.Mediator;
using Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;

namespace Octopus.Server.Extensibility.ServiceNowIntegration.Precondition
{
    /// <summary>
    /// Reacts only to Completed events for deployments and runbook runs, handing the stored record to
    /// the completer.
    /// </summary>
    [Endpoint("MessageBusEndpoint")]
    public class ServiceNowReviewStateHandler :
        IEventuallyHandleEvent<DeploymentEvent>,
        IEventuallyHandleEvent<RunbookRunEventV2>
    {
        readonly IReadOnlyDocumentStore<Deployment, DeploymentId> deploymentDocumentStore;        
        readonly IReadOnlyDocumentStore<RunbookRun, string> runbookRunDocumentStore;
        /// <summary>
        /// Receives both deployments and runbook runs, so Complete must accept each of them as an
        /// execution.
        /// </summary>
        readonly ICompleteChangeRequest serviceNowContinuousDeploymentCompleter;
        readonly ISystemLog systemLog;

        public ServiceNowReviewStateHandler(IReadOnlyDocumentStore<Deployment, DeploymentId> deploymentDocumentStore,
            IReadOnlyDocumentStore<RunbookRun, string> runbookRunDocumentStore,
            ICompleteChangeRequest serviceNowContinuousDeploymentCompleter,
            ISystemLog systemLog)
        {
            this.deploymentDocumentStore = deploymentDocumentStore;
            this.runbookRunDocumentStore = runbookRunDocumentStore;
            this.serviceNowContinuousDeploymentCompleter = serviceNowContinuousDeploymentCompleter;
            this.systemLog = systemLog;
        }

        public async Task Handle(DeploymentEvent e, CancellationToken cancellationToken)
        {
            // Only the Completed event triggers completion. Any other event type would otherwise
            // attempt the move again.
            if (!e.EventType.Equals(DeploymentEventType.Completed))
                return;

            //need to get the connection from the approval
            var deployment = await deploymentDocumentStore.GetOrNullAsync(e.DeploymentId, cancellationToken);
            // A deleted deployment is not treated as an error; the event is dropped after a
            // warning.
            if (deployment == null)
            {
                systemLog.Warn($"Unable to move approving change request as deployment with id '{e.DeploymentId}' no longer exists");
                return;
            }

            // Only the missing-approval case is caught. Other failures from the completer still
            // leave the handler.
            try
            {
                await serviceNowContinuousDeploymentCompleter.Complete(deployment, cancellationToken);
            }
            catch (ServerTaskApprovalMissingException ex)
            {
                systemLog.Warn($"Unable to move approving change request: {ex.Message}");
            }
        }

        public async Task Handle(RunbookRunEventV2 e, CancellationToken cancellationToken)
        {
            // Same rule as for deployments: only Completed runbook runs move the change.
            if (!e.EventType.Equals(RunbookRunEventType.Completed))
                return;

            //need to get the connection from the approval
            var runbookRun = await runbookRunDocumentStore.GetOrNullAsync(e.RunbookRunId.Value, cancellationToken);
            // The lookup uses the id's string Value because this store is keyed by string. A
            // missing run is warned about and skipped.
            if (runbookRun == null)
            {
                systemLog.Warn($"Unable to move approving change request as runbook run with id '{e.RunbookRunId}' no longer exists");
                return;
            }

            // As with deployments, only a missing approval is turned into a warning.
            try
            {
                await serviceNowContinuousDeploymentCompleter.Complete(runbookRun, cancellationToken);
            }
            catch (ServerTaskApprovalMissingException ex)
            {
                systemLog.Warn($"Unable to move approving change request: {ex.Message}");
            }
        }
    }
}
