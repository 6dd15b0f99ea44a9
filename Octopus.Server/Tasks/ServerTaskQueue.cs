using Octopus.ImportExport.Import;
using Octopus.ImportExport.Export.Projects;
using Octopus.ImportExport.Export;
using Octopus.Core.Orchestration.ServerTasks;
using Octopus.Core.Model.Projects;
using Octopus.Core.Features.ServerTasks.TaskArguments;
using Autofac;
using Newtonsoft.Json.Linq;
using Octopus.Core.Infrastructure.DomainEvents;
using Octopus.Core.Model.ServerTaskApproval;
using Octopus.Core.Model.ServerTasks;
using Octopus.Core.Persistence;
using Octopus.Core.Tasks;
using Octopus.Core.Features.Runbooks.MessageContracts;
using Octopus.Diagnostics;
using Octopus.Server.Extensibility.HostServices.Diagnostics;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.Approvals;
using Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;
using Octopus.Server.MessageContracts.Features.Projects.Runbooks.RunbookRuns;
using Octopus.Server.ServiceBus;

namespace Octopus.Server.Tasks;

/// <summary>
/// The server task queue. Each pass runs the preconditions of the queued tasks (each is
/// initialised once for a task, then checked on every pass): a task all of them let run is handed
/// on to execution, one that any of them fails is failed, and the others wait. The pass also asks
/// for every open change approval to be checked again. A deployment's or runbook run's task handed
/// on then has its steps run by <see cref="ExecutionStepRunner"/> (the stand-in for the engine that
/// executes tasks) and ends. A deployment's or runbook run's task that
/// the queue first sees (queued), starts (is handed on) or ends has its <see cref="DeploymentEvent"/> or
/// <see cref="RunbookRunEventV2"/> published on the bus; any task that starts or fails has its
/// domain event (started, failed) handed to the handlers. A pass runs every
/// <c>Octopus:ServerTaskQueue:IntervalSeconds</c> (5 by default).
/// </summary>
public class ServerTaskQueue(ILifetimeScope rootScope, ISystemLog systemLog, IConfiguration configuration) : BackgroundService
{
    readonly TimeSpan Interval = TimeSpan.FromSeconds(configuration.GetValue("Octopus:ServerTaskQueue:IntervalSeconds", 5));
    readonly HashSet<string> initialised = new(StringComparer.OrdinalIgnoreCase);

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        while (!stoppingToken.IsCancellationRequested)
        {
            await Task.Delay(Interval, stoppingToken);
            try
            {
                await RunPass(stoppingToken);
            }
            catch (Exception ex) when (!stoppingToken.IsCancellationRequested)
            {
                systemLog.Error(ex, "The server task queue pass failed");
            }
        }
    }

    public async Task RunPass(CancellationToken cancellationToken)
    {
        await using var scope = rootScope.BeginLifetimeScope();
        var tasks = scope.Resolve<IDocumentStore<ServerTask, string>>();
        var publisher = scope.Resolve<IDomainEventPublisher>();
        foreach (var task in tasks.Query().Where(t => t.State == ServerTaskState.Queued).ToList())
        {
            await using var taskScope = scope.BeginLifetimeScope();
            if (!initialised.Contains(task.Id) && ExecutionEvent(task, "Queued") is { } queued)
                scope.Resolve<InProcessServiceBus>().Enqueue(queued);
            task.State = await CheckPreconditions(task, taskScope, cancellationToken);
            if (task.State == ServerTaskState.Executing && TaskBodies.Contains(task.Name))
                task.State = await RunBody(task, taskScope, cancellationToken);
            await UpdateAndAnnounce(task);
            if (task.State == ServerTaskState.Executing && ExecutionStepRunner.Runs(task))
            {
                await taskScope.Resolve<ExecutionStepRunner>().Run(task, cancellationToken);
                await UpdateAndAnnounce(task);
            }
        }

        // The task written, then its start or failure handed to the domain events' handlers and, for an
        // execution, its bus event queued (a success raises its own domain event when written).
        async Task UpdateAndAnnounce(ServerTask task)
        {
            await tasks.Update(task, cancellationToken);
            if (task.State == ServerTaskState.Executing)
                await publisher.Publish(new ServerTaskStartedDomainEvent(task), cancellationToken);
            else if (task.State == ServerTaskState.Failed)
                await publisher.Publish(new ServerTaskFailedDomainEvent(task), cancellationToken);
            if (ExecutionEvent(task) is { } fact)
                scope.Resolve<InProcessServiceBus>().Enqueue(fact);
        }

        var approvals = scope.Resolve<IDocumentStore<ServerTaskApproval, ServerTaskApprovalId>>();
        foreach (var approval in approvals.Query().Where(a => !a.IsComplete).ToList())
            await publisher.Publish(new ServerTaskApprovalCheckTimeHasPassedDomainEvent(approval), cancellationToken);
    }

    async Task<ServerTaskState> CheckPreconditions(ServerTask task, ILifetimeScope scope, CancellationToken cancellationToken)
    {
        var preconditions = scope.Resolve<IEnumerable<ITaskPrecondition>>().ToList();
        try
        {
            if (initialised.Add(task.Id))
                foreach (var precondition in preconditions)
                    await precondition.Initialise(task, cancellationToken);

            var results = new List<TaskPreconditionCheckResult>();
            foreach (var precondition in preconditions)
                results.Add(await precondition.Check(task, cancellationToken));

            if (results.FirstOrDefault(r => r.Outcome == TaskPreconditionOutcome.Fail) is { } failed)
                return Fail(task, scope, $"{failed.PreconditionName}: {failed.Message}");
            return results.Any(r => r.Outcome == TaskPreconditionOutcome.Wait) ? ServerTaskState.Queued : ServerTaskState.Executing;
        }
        catch (Exception ex)
        {
            return Fail(task, scope, ex.Message);
        }
    }

    /// <summary>
    /// The bus event of a deployment or runbook run whose task has started or ended; null for other
    /// tasks, for one that names no execution, and for one still queued.
    /// </summary>
    static IEvent? ExecutionEvent(ServerTask task)
    {
        var eventType = task.State switch
        {
            ServerTaskState.Executing => "Started",
            ServerTaskState.Success => "Completed",
            ServerTaskState.Failed => "Failed",
            ServerTaskState.Canceled => "Cancelled",
            _ => null
        };
        return eventType == null ? null : ExecutionEvent(task, eventType);
    }

    /// <summary>The bus event of the given type of a deployment or runbook run's task (the queue raises "Queued" when it first sees the task).</summary>
    static IEvent? ExecutionEvent(ServerTask task, string eventType)
    {
        return task.Name switch
        {
            "Deploy" when task.Arguments.Value<string>("DeploymentId") is { } deploymentId
                => new DeploymentEvent(new DeploymentId(deploymentId), Enum.Parse<DeploymentEventType>(eventType), task.GetCorrelationId()),
            "RunbookRun" when task.Arguments.Value<string>("RunbookRunId") is { } runbookRunId
                => new RunbookRunEventV2(new RunbookRunId(runbookRunId), Enum.Parse<RunbookRunEventType>(eventType), task.GetCorrelationId()),
            _ => null
        };
    }

    static readonly string[] TaskBodies = [ServerTaskFactory.ExportProjectsTaskName, ServerTaskFactory.ImportProjectsTaskName];

    /// <summary>
    /// Runs the body of a task whose work is the server's own (a project export or import), in a
    /// scope that knows the task and with the task's log pushed: the task succeeds when the body
    /// returns and fails with the body's error.
    /// </summary>
    static async Task<ServerTaskState> RunBody(ServerTask task, ILifetimeScope scope, CancellationToken cancellationToken)
    {
        await using var bodyScope = scope.BeginLifetimeScope(b => b.RegisterInstance<ITaskContext>(new TaskContext(task.Id)));
        var taskLog = bodyScope.Resolve<ITaskLogFactory>().Create(task.GetCorrelationId());
        try
        {
            using (bodyScope.Resolve<ITaskLogStackFactory>().Push(taskLog))
            {
                if (task.Name == ServerTaskFactory.ExportProjectsTaskName)
                    await bodyScope.Resolve<IExporter>().Export<Project, string, ProjectExportTaskArguments>(task.SpaceId!,
                        task.Arguments.ToObject<ProjectExportTaskArguments>(ServerTaskFactory.ArgumentsSerializer)!, cancellationToken);
                else
                    await bodyScope.Resolve<IImporter>().Import(task.Arguments.ToObject<ImportTaskArguments>(ServerTaskFactory.ArgumentsSerializer)!, taskLog, cancellationToken);
            }
            return ServerTaskState.Success;
        }
        catch (Exception ex)
        {
            taskLog.Error(ex.Message);
            task.ErrorMessage = ex.Message;
            return ServerTaskState.Failed;
        }
    }

    static ServerTaskState Fail(ServerTask task, ILifetimeScope scope, string reason)
    {
        scope.Resolve<ITaskLogFactory>().Create(task.GetCorrelationId()).Error(reason);
        task.ErrorMessage = reason;
        return ServerTaskState.Failed;
    }
}
