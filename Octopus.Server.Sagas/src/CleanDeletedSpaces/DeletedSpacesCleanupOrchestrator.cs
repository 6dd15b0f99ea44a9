/*
 * Runs the cleanup saga for spaces recorded as deleted. A start command reads all DeletedSpace ids
 * and, if there are any, starts a saga, builds a server task that is already executing, adds it to
 * the database context, and saves the saga through the repository. Per-space completion events are
 * applied to the loaded saga. A cancel command marks the matching server task as cancelling. A
 * cancelling event for a "DeleteSpaces" task cancels its saga. The saga and its server task are
 * linked only by a shared correlation id.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NServiceBus;
using Octopus.Core.Extensions;
using Octopus.Core.Infrastructure.DomainEvents;
using Octopus.Core.Infrastructure.ServiceBus;
using Octopus.Core.MessageContracts.ServiceBus.DeletedSpacesCleanup;
using Octopus.Core.Model.Clustering;
using Octopus.Core.Model.ServerTasks;
using Octopus.Core.Model.Spaces;
using Octopus.Core.Persistence;
using Octopus.Core.Persistence.Database;
using Octopus.Core.Persistence.Database.Functions.Relational.Queryable;
using Octopus.Core.Properties;
using Octopus.Diagnostics;
using Octopus.Server.Extensibility.HostServices.Diagnostics;
using Octopus.Server.MessageContracts.Diagnostics;
using Octopus.Server.MessageContracts.Features.ServerTasks;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Time;

namespace Octopus.Server.Sagas.CleanDeletedSpaces
{
    [Endpoint("CoreEndpoint")]
    public class DeletedSpacesCleanupOrchestrator :
        IHandleMessages<StartDeletedSpaceCleanupCommand>,
        IHandleMessages<SpaceCleanupCompletedEvent>,
        IHandleMessages<CancelDeletedSpaceCleanupCommand>,
        IHandleDomainEvent<ServerTaskCancellingDomainEvent>
    {
        readonly IOctopusDbContextProvider dbContextProvider;
        readonly ISagaRepository<DeletedSpacesCleanupSaga> repository;
        readonly IIdAllocator idAllocator;
        readonly IClock clock;
        readonly ITaskLogFactory taskLogFactory;

        public DeletedSpacesCleanupOrchestrator(
            IOctopusDbContextProvider dbContextProvider,
            ISagaRepository<DeletedSpacesCleanupSaga> repository,
            IIdAllocator idAllocator,
            IClock clock,
            ITaskLogFactory taskLogFactory)
        {
            this.dbContextProvider = dbContextProvider;
            this.repository = repository;
            this.idAllocator = idAllocator;
            this.clock = clock;
            this.taskLogFactory = taskLogFactory;
        }

        public async Task Handle(StartDeletedSpaceCleanupCommand message, IMessageHandlerContext context)
        {
            var dbContext = await dbContextProvider.GetAsync(context.CancellationToken);
            var spaceIds = await dbContext.Set<DeletedSpace>()
                .Select(s => s.SpaceId)
                .ToListAsync(context.CancellationToken);
            // With no deleted spaces, no saga and no server task are created.
            if (spaceIds.Count == 0)
            {
                return;
            }

            // A fresh id is generated for each run. CreateServerTask reads the correlation id back
            // from the returned task details, so the task, its log and the saga all share it.
            var correlationId = $"ServerTask_{Guid.NewGuid()}".ToCorrelationId();
            var result = DeletedSpacesCleanupSaga.StartNew(correlationId, spaceIds);
            var serverTask = await CreateServerTask(result.TaskDetails, context.CancellationToken);
            // The task is only added to the context here. Saving it is not done in this method.
            dbContext.Set<ServerTask>().Add(serverTask);
            await repository.Update(result.Saga, result, context.CancellationToken);
        }

        public async Task Handle(SpaceCleanupCompletedEvent message, IMessageHandlerContext context)
        {
            var saga = await repository.Load(message.CorrelationId, context.CancellationToken);
            // A completion event whose correlation id matches no stored saga is dropped without
            // error.
            if (saga is null)
            {
                return;
            }

            var result = saga.CompleteSpaceCleanup(message.SpaceId);
            await repository.Update(saga, result, context.CancellationToken);
        }

        public async Task Handle(CancelDeletedSpaceCleanupCommand command, IMessageHandlerContext context)
        {
            await CancelServerTask(command.CorrelationId, context.CancellationToken);
        }

        public async Task Handle(ServerTaskCancellingDomainEvent domainEvent, CancellationToken cancellationToken)
        {
            // Only tasks named "DeleteSpaces" belong to this saga. Cancellations of any other task
            // pass straight through.
            if (domainEvent.ServerTask.Name != "DeleteSpaces")
            {
                return;
            }

            // The task's correlation id is the key the saga was stored under when the run started.
            var correlationId = domainEvent.ServerTask.GetCorrelationId();
            var saga = await repository.Load(correlationId, cancellationToken);
            if (saga is null)
            {
                return;
            }

            var result = saga.Cancel();
            await repository.Update(saga, result, cancellationToken);
        }

        async Task<ServerTask> CreateServerTask(TaskDetails taskDetails, CancellationToken cancellationToken)
        {
            var serverTaskId = await idAllocator.AllocateIdAsync<ServerTask, string>(cancellationToken);
            var nowUtc = clock.GetUtcTime();
            var serverTask = new ServerTask(taskDetails.SpaceId,
                serverTaskId.ToServerTaskId(),
                taskDetails.Name,
                taskDetails.Description,
                nowUtc,
                TaskWeights.Normal,
                correlationId: taskDetails.CorrelationId);
            // The task is queued and then moved to executing with the same timestamp. It is
            // stamped with a node id built from "Sagas", so it shows as running as soon as it
            // exists.
            serverTask.Queue();
            serverTask.StartExecuting(OctopusApplication.InformationalVersion, nowUtc, ExecutionPipeline.Complete);
            serverTask.ServerNodeId = OctopusServerNode.BuildId("Sagas");
            // The description is written to the task log kept under the run's correlation id.
            taskLogFactory.Create(taskDetails.CorrelationId).Info(taskDetails.Description);
            return serverTask;
        }

        async Task CancelServerTask(CorrelationId correlationId, CancellationToken cancellationToken)
        {
            var dbContext = await dbContextProvider.GetAsync(cancellationToken);
            // Row and update lock hints hold this task row while its state is checked and changed.
            var serverTask = await dbContext.Set<ServerTask>()
                .WithTableHints(TableHint.RowLock, TableHint.UpdLock)
                .FirstOrDefaultAsync(s => s.CorrelationId == correlationId, cancellationToken);
            // A missing task, or one already in a completed state, is left untouched. This means
            // repeated cancel commands do nothing.
            if (serverTask is null || ServerTaskStates.Completed.Contains(serverTask.State))
            {
                return;
            }
            // This only updates the task. The saga itself is cancelled by the
            // ServerTaskCancellingDomainEvent handler.
            serverTask.Cancel(false, clock.GetUtcTime());
            dbContext.Set<ServerTask>().Update(serverTask);
        }
    }
}
