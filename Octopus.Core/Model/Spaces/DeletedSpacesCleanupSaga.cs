using System.Collections.Generic;
using System.Linq;
using NServiceBus;
using Octopus.Core.Model.ServerTasks;
using Octopus.Core.MessageContracts.ServiceBus;
using Octopus.Core.MessageContracts.ServiceBus.DeletedSpacesCleanup;
using Saga = Octopus.Server.Sagas.Saga;
using Octopus.Server.MessageContracts.Diagnostics;
using Octopus.Server.MessageContracts.Features.ServerTasks;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Core.Model.Spaces
{
    /// <summary>
    /// Cleans up the deleted spaces one after another under one "DeleteSpaces" server task. A cancel
    /// lets the space being cleaned finish, then ends the task as cancelled.
    /// </summary>
    public class DeletedSpacesCleanupSaga : Saga
    {
        public const string TaskName = "DeleteSpaces";

        DeletedSpacesCleanupSaga() : base(null!)
        {
        }

        DeletedSpacesCleanupSaga(CorrelationId correlationId, List<SpaceId> spaceIds) : base(correlationId)
        {
            RemainingSpaceIds = spaceIds;
        }

        /// <summary>The spaces still to clean; the first is being cleaned.</summary>
        public List<SpaceId> RemainingSpaceIds { get; private set; } = [];

        public bool IsCancelled { get; private set; }

        public static SagaStartResult<DeletedSpacesCleanupSaga> StartNew(CorrelationId correlationId, IReadOnlyCollection<SpaceId> spaceIds)
        {
            var saga = new DeletedSpacesCleanupSaga(correlationId, spaceIds.Distinct().ToList());
            var taskDetails = new TaskDetails(null, TaskName, $"Clean up {saga.RemainingSpaceIds.Count} deleted space(s)", correlationId);
            return new SagaStartResult<DeletedSpacesCleanupSaga>(saga, taskDetails, [saga.CleanUpNextSpace()]);
        }

        public SagaResult CompleteSpaceCleanup(SpaceId spaceId)
        {
            // A repeated completion of a space that is no longer listed changes nothing.
            if (!RemainingSpaceIds.Remove(spaceId))
                return new SagaResult([], false);
            if (IsCancelled)
                return Finish(TaskState.Cancelled);
            if (RemainingSpaceIds.Count == 0)
                return Finish(TaskState.Success);
            return new SagaResult([CleanUpNextSpace()], false);
        }

        public SagaResult Cancel()
        {
            IsCancelled = true;
            return new SagaResult([], false);
        }

        ICommand CleanUpNextSpace() => new CleanUpDeletedSpaceCommand(CorrelationId, RemainingSpaceIds[0]);

        SagaResult Finish(TaskState state) => new([new UpdateTaskStateCommand(CorrelationId, state)], true);
    }
}
