/*
 * Applies a task state change carried by a command to the stored ServerTask. The task is loaded
 * with a lock by correlation id. If it is missing, this is logged at verbose level and the command
 * is otherwise ignored. For completed states the task log is finished first. Cancelled and Success
 * are then applied with the current UTC time, and the task is written back. Other states leave the
 * task unchanged but still save it. A DomainException is logged as a warning and swallowed, so
 * handling ends normally.
 */
using System.Linq;
using System.Threading.Tasks;
using NServiceBus;
using Octopus.Core.Infrastructure.ServiceBus;
using Octopus.Core.MessageContracts.ServiceBus;
using Octopus.Core.Model.ServerTasks;
using Octopus.Core.Persistence;
using Octopus.Server.Extensibility.HostServices.Diagnostics;
using Octopus.Server.MessageContracts.Features.ServerTasks;
using Octopus.Time;
using Serilog;

namespace Octopus.Server.Sagas.Tasks
{
    [Endpoint(OctopusEndpointConstants.CoreEndpoint)]
    public class UpdateTaskStateCommandHandler : IHandleMessages<UpdateTaskStateCommand>
    {
        readonly IDocumentStore<ServerTask, string> taskStore;
        readonly ITaskLogFactory taskLogFactory;
        readonly ILogger logger;
        readonly IClock clock;

        public UpdateTaskStateCommandHandler(
            IDocumentStore<ServerTask, string> taskStore,
            ILogger logger,
            IClock clock,
            ITaskLogFactory taskLogFactory)
        {
            this.taskStore = taskStore;
            this.taskLogFactory = taskLogFactory;
            this.logger = logger;
            this.clock = clock;
        }

        public async Task Handle(UpdateTaskStateCommand message, IMessageHandlerContext context)
        {
            var task = await taskStore.GetOrNullWithLockAsync(message.CorrelationId, context.CancellationToken);
            if (task == null)
            {
                logger.Verbose("Server task with correlation ID {CorrelationId} was not found.", message.CorrelationId);
                return;
            }

            try
            {
                // The log is finished before the state change, so it stays finished even if Cancel
                // or Complete below throws a DomainException.
                if (TaskStates.Completed.Contains(message.NewState))
                {
                    FinishTaskLog(task);
                }

                if (message.NewState == MessageContracts.Features.ServerTasks.TaskState.Cancelled)
                {
                    // The cancellation is recorded as if a processor had already picked up the
                    // task.
                    task.Cancel(hasBeenPickedUpByProcessor: true, clock.GetUtcTime());
                }
                else if (message.NewState == MessageContracts.Features.ServerTasks.TaskState.Success)
                {
                    task.Complete(clock.GetUtcTime());
                }

                await taskStore.Update(task, context.CancellationToken);
            }
            catch (Core.Model.Exceptions.DomainException ex)
            {
                // Swallowing the exception means the update is not saved, yet the message is still
                // treated as handled.
                logger.Warning(ex, "Failed to update state of task {TaskId} to {NewState}.", task.Id, message.NewState);
            }
        }

        void FinishTaskLog(ServerTask task)
        {
            // The log is found through the task's own correlation id rather than the one on the
            // message.
            var taskLog = taskLogFactory.Create(task.GetCorrelationId());
            taskLogFactory.Finish(taskLog);
        }
    }
}
