/*
 * Reacts to deployment events off the message bus and, when a deployment starts, appends ITSM
 * approval details to that deployment's task log. Any other event type is ignored. The deployment
 * is loaded first, and if it has been deleted a system warning is logged and the handler stops.
 * The task log is chosen by the event's correlation id, not by the deployment. Only
 * ServerTaskApprovalMissingException is caught and turned into a warning.
 */
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Infrastructure.ServiceBus;
using Octopus.Core.Model.Projects;
using Octopus.Core.Persistence;
using Octopus.Diagnostics;
using Octopus.Server.Extensibility.HostServices.Diagnostics;
using Octopus.Server.Extensibility.Mediator;
using Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;
using Serilog;

namespace Octopus.Server.Extensibility.ITSM.Core.Precondition;

[Endpoint("MessageBusEndpoint")]
public abstract class ChangeControlledDeploymentStartHandlerBase : IEventuallyHandleEvent<DeploymentEvent>
{
    private readonly ITaskLogFactory taskLogFactory;
    private readonly IDocumentStore<Deployment, DeploymentId> deploymentDocumentStore;
    private readonly IStartTaskLogAppender startTaskLogAppender;
    private readonly ISystemLog systemLog;

    protected ChangeControlledDeploymentStartHandlerBase(
        ITaskLogFactory taskLogFactory,
        IDocumentStore<Deployment, DeploymentId> deploymentDocumentStore,
        IStartTaskLogAppender startTaskLogAppender,
        ISystemLog systemLog
    )
    {
        this.taskLogFactory = taskLogFactory;
        this.deploymentDocumentStore = deploymentDocumentStore;
        this.startTaskLogAppender = startTaskLogAppender;
        this.systemLog = systemLog;
    }

    public async Task Handle(DeploymentEvent @event, CancellationToken cancellationToken)
    {
        // Started is the only event type that does any work. Every other deployment event returns
        // at once without touching the store.
        if (!@event.EventType.Equals(DeploymentEventType.Started))
            return;

        var deployment = await deploymentDocumentStore.GetOrNullAsync(@event.DeploymentId, cancellationToken);
        // The deployment can be deleted between the event being raised and being handled. That
        // case ends quietly with a warning instead of failing the handler.
        if (deployment is null)
        {
            systemLog.Warn($"Unable to record ITSM approval detail to the task log as id '{@event.DeploymentId}' " +
                           "no longer exists");

            return;
        }

        // The log is found from the event's TaskLogCorrelationId, so entries go to the log the
        // event points at.
        var taskLog = taskLogFactory.Create(@event.TaskLogCorrelationId);

        try
        {
            await startTaskLogAppender.AppendToTaskLog(deployment, taskLog, cancellationToken);
        }
        catch (ServerTaskApprovalMissingException e)
        {
            // A missing approval record only produces a warning. Any other exception from the
            // appender propagates out of Handle.
            systemLog.Warn("Unable to record ITSM approval detail to the task log: " + e.Message);
        }
    }
}
