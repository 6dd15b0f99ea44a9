/*
 * Does the same job as the deployment start handler, but for runbook run events. On a Started
 * event only, it loads the runbook run and appends ITSM approval details to the task log named by
 * the event's correlation id. If the run no longer exists, it logs a system warning and stops. A
 * missing approval record is turned into a warning, and other exceptions propagate.
 */
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Features.Runbooks.MessageContracts;
using Octopus.Core.Infrastructure.ServiceBus;
using Octopus.Core.Model.Projects;
using Octopus.Core.Persistence;
using Octopus.Diagnostics;
using Octopus.Server.Extensibility.HostServices.Diagnostics;
using Octopus.Server.Extensibility.Mediator;
using Serilog;

namespace Octopus.Server.Extensibility.ITSM.Core.Precondition;

[Endpoint("MessageBusEndpoint")]
public abstract class ChangeControlledRunbookRunStartHandlerBase : IEventuallyHandleEvent<RunbookRunEventV2>
{
    private readonly ITaskLogFactory taskLogFactory;
    private readonly IDocumentStore<RunbookRun, string> runbookRunDocumentStore;
    private readonly IStartTaskLogAppender startTaskLogAppender;
    private readonly ISystemLog systemLog;

    protected ChangeControlledRunbookRunStartHandlerBase(
        ITaskLogFactory taskLogFactory,
        IDocumentStore<RunbookRun, string> runbookRunDocumentStore,
        IStartTaskLogAppender startTaskLogAppender,
        ISystemLog systemLog
    )
    {
        this.taskLogFactory = taskLogFactory;
        this.runbookRunDocumentStore = runbookRunDocumentStore;
        this.startTaskLogAppender = startTaskLogAppender;
        this.systemLog = systemLog;
    }

    public async Task Handle(RunbookRunEventV2 @event, CancellationToken cancellationToken)
    {
        // Events other than Started return before any lookup.
        if (!@event.EventType.Equals(RunbookRunEventType.Started))
            return;

        // This store is keyed by plain string, so the typed id is unwrapped with Value before the
        // lookup.
        var runbookRun = await runbookRunDocumentStore.GetOrNullAsync(@event.RunbookRunId.Value, cancellationToken);

        if (runbookRun is null)
        {
            // A deleted run is not treated as an error. The warning includes the typed id as text.
            systemLog.Warn(
                $"Unable to record ITSM approval detail to the task log as id '{@event.RunbookRunId}' no longer exists.");
            return;
        }

        var taskLog = taskLogFactory.Create(@event.TaskLogCorrelationId);

        try
        {
            await startTaskLogAppender.AppendToTaskLog(runbookRun, taskLog, cancellationToken);
        }
        catch (ServerTaskApprovalMissingException e)
        {
            // Only ServerTaskApprovalMissingException is caught here. Any other failure from the
            // appender reaches the caller.
            systemLog.Warn("Unable to record ITSM approval detail to the task log: " + e.Message);
        }
    }
}
