/*
 * Records ITSM work notes on a change request when a deployment or runbook run finishes. The event
 * handler drops all but Completed, Failed and Cancelled events, loads the execution and passes it
 * to an IWorkNotesAppender. The generic appender builds an ITSM context, finds the stored approval
 * for the task and provider, renders an event description and hands it to the subclass to write.
 * Subclasses decide whether notes are wanted at all and how a note reaches the provider.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Extensions;
using Octopus.Core.Features.Runbooks.MessageContracts;
using Octopus.Core.Infrastructure.ServiceBus;
using Octopus.Core.Model.Projects;
using Octopus.Core.Model.ServerTaskApproval;
using Octopus.Core.Persistence;
using Octopus.Diagnostics;
using Octopus.Server.Extensibility.Mediator;
using Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;
using Octopus.Server.MessageContracts.Features.ServerTasks;

namespace Octopus.Server.Extensibility.ITSM.Core.Precondition
{
    /// <summary>
    /// TContextType is the provider's context shape; contextBuilder produces it, and it feeds both
    /// the description generator and the approval lookup.
    /// </summary>
    public abstract class WorkNotesAppender<TContextType>
        : IWorkNotesAppender where TContextType : ItsmExecutionContext
    {
        private readonly IItsmContextBuilder<TContextType> contextBuilder;
        private readonly IChangeDescriptionGenerator descriptionGenerator;
        private readonly IReadOnlyDocumentStore<ServerTaskApproval, Octopus.Server.MessageContracts.Features.Approvals.ServerTaskApprovalId> serverTaskApprovalDocumentStore;

        /// <summary>
        /// Checked before any context is built, so returning false skips all store and provider
        /// work.
        /// </summary>
        protected abstract bool ChangeRequestWorkNotesAreRequired();
        protected abstract Task AddNoteToApproval(ServerTaskApproval serverTaskApproval, string description, CancellationToken cancellationToken);

        protected WorkNotesAppender(
            IItsmContextBuilder<TContextType> contextBuilder,
            IChangeDescriptionGenerator descriptionGenerator,
            IReadOnlyDocumentStore<ServerTaskApproval, Octopus.Server.MessageContracts.Features.Approvals.ServerTaskApprovalId> serverTaskApprovalDocumentStore)
        {
            this.contextBuilder = contextBuilder;
            this.descriptionGenerator = descriptionGenerator;
            this.serverTaskApprovalDocumentStore = serverTaskApprovalDocumentStore;
        }

        /// <summary>
        /// The context must be built before the approval lookup, which filters by the context's
        /// ApprovalProviderId and uses its execution id and description in the error.
        /// </summary>
        public async Task AppendWorkNotes(Deployment deployment, DeploymentEventType eventType, CancellationToken cancellationToken)
        {
            if (!ChangeRequestWorkNotesAreRequired())
            {
                return;
            }

            var context = await contextBuilder.Create(deployment, cancellationToken);

            // Executions that never needed approval have no stored approval, so returning here
            // keeps the lookup from throwing for them.
            if (!context.RequiresApproval)
            {
                return;
            }

            // A missing approval throws ServerTaskApprovalMissingException to the caller; the
            // event handler below turns it into a warning.
            var serverTaskApproval = await GetServerTaskApproval(deployment, cancellationToken, context);
            var description = descriptionGenerator.GenerateDeploymentEventDescription(context, eventType);
            await AddNoteToApproval(serverTaskApproval, description, cancellationToken);
        }

        /// <summary>
        /// Same steps as the deployment overload, with the runbook run given to the context builder
        /// and the runbook description method.
        /// </summary>
        public async Task AppendWorkNotes(RunbookRun runbookRun, RunbookRunEventType eventType, CancellationToken cancellationToken)
        {
            if (!ChangeRequestWorkNotesAreRequired())
            {
                return;
            }

            var context = await contextBuilder.Create(runbookRun, cancellationToken);

            if (!context.RequiresApproval)
            {
                return;
            }

            var serverTaskApproval = await GetServerTaskApproval(runbookRun, cancellationToken, context);
            var description = descriptionGenerator.GenerateRunbookRunEventDescription(context, eventType);
            await AddNoteToApproval(serverTaskApproval, description, cancellationToken);
        }

        /// <summary>
        /// Matching on both task id and provider id means a task with approvals from several
        /// providers yields only this provider's. No match throws rather than returning null, so
        /// AddNoteToApproval never receives null from here.
        /// </summary>
        async Task<ServerTaskApproval> GetServerTaskApproval(IExecution execution, CancellationToken cancellationToken, TContextType context)
        {
            var taskId = execution.TaskId.ToServerTaskId();
            var serverTaskApproval = await serverTaskApprovalDocumentStore.Query()
                .Where(a => a.ServerTaskId == taskId && a.ApprovalProviderId == context.ApprovalProviderId)
                .FirstOrDefaultAsync(cancellationToken)
                ?? throw new ServerTaskApprovalMissingException(context.ApprovalProviderId, context.ExecutionId, context.ExecutionDescription);

            return serverTaskApproval;
        }
    }

    /// <summary>
    /// Base for message bus handlers that turn terminal deployment and runbook run events into work
    /// notes; a derived class supplies the appender.
    /// </summary>
    [Endpoint("MessageBusEndpoint")]
    public abstract class WorkNotesAppenderEventHandler : IEventuallyHandleEvent<DeploymentEvent>, IEventuallyHandleEvent<RunbookRunEventV2>
    {
        /// <summary>
        /// Only these outcomes produce a note; any other event type returns before the store is
        /// read.
        /// </summary>
        private static readonly DeploymentEventType[] DeploymentEventTypesHandled =
        {
            DeploymentEventType.Completed,
            DeploymentEventType.Failed,
            DeploymentEventType.Cancelled
        };

        private static readonly RunbookRunEventType[] RunbookRunEventTypesHandled =
        {
            RunbookRunEventType.Completed,
            RunbookRunEventType.Failed,
            RunbookRunEventType.Cancelled
        };

        private readonly IReadOnlyDocumentStore<Deployment, Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments.DeploymentId> deploymentDocumentStore;
        private readonly IReadOnlyDocumentStore<RunbookRun, string> runbookRunDocumentStore;
        private readonly IWorkNotesAppender workNotesAppender;
        private readonly ISystemLog systemLog;

        protected WorkNotesAppenderEventHandler(
            IReadOnlyDocumentStore<Deployment, Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments.DeploymentId> deploymentDocumentStore,
            IReadOnlyDocumentStore<RunbookRun, string> runbookRunDocumentStore,
            IWorkNotesAppender workNotesAppender,
            ISystemLog systemLog)
        {
            this.deploymentDocumentStore = deploymentDocumentStore;
            this.runbookRunDocumentStore = runbookRunDocumentStore;
            this.workNotesAppender = workNotesAppender;
            this.systemLog = systemLog;
        }

        public async Task Handle(DeploymentEvent e, CancellationToken cancellationToken)
        {
            if (!DeploymentEventTypesHandled.Contains(e.EventType))
            {
                return;
            }

            // The deployment may have been deleted before the event is handled; this is logged as
            // a warning and the event dropped.
            var deployment = await deploymentDocumentStore.GetOrNullAsync(e.DeploymentId, cancellationToken);
            if (deployment is null)
            {
                systemLog.Warn($"Unable to record ITSM work notes as deployment with id '{e.DeploymentId}' no longer exists");
                return;
            }

            // Only the missing-approval case is absorbed; any other exception from the appender
            // leaves Handle.
            try
            {
                await workNotesAppender.AppendWorkNotes(deployment, e.EventType, cancellationToken);
            }
            catch (ServerTaskApprovalMissingException missingException)
            {
                systemLog.Warn($"Unable to append notes to change request: {missingException.Message}");
            }
        }

        public async Task Handle(RunbookRunEventV2 e, CancellationToken cancellationToken)
        {
            if (!RunbookRunEventTypesHandled.Contains(e.EventType))
            {
                return;
            }

            var runbookRun = await runbookRunDocumentStore.GetOrNullAsync(e.RunbookRunId.Value, cancellationToken);
            if (runbookRun is null)
            {
                systemLog.Warn($"Unable to record ITSM work notes as runbook run with id '{e.RunbookRunId}' no longer exists");
                return;
            }

            try
            {
                await workNotesAppender.AppendWorkNotes(runbookRun, e.EventType, cancellationToken);
            }
            catch (ServerTaskApprovalMissingException missingException)
            {
                // As with deployments, a missing approval becomes a warning and Handle completes
                // normally.
                systemLog.Warn($"Unable to apply notes to change request: {missingException.Message}");
            }
        }
    }
}
