using NServiceBus;
using Octopus.Core.Model.ServerTasks;

namespace Octopus.Core.Model
{
    /// <summary>The first step of a new saga: the saga, and the server task that shows its work.</summary>
    public class SagaStartResult<TSaga> : SagaResult
    {
        public SagaStartResult(TSaga saga, TaskDetails taskDetails, ICommand[] sideEffects) : base(sideEffects, false)
        {
            Saga = saga;
            TaskDetails = taskDetails;
        }

        public TSaga Saga { get; }
        public TaskDetails TaskDetails { get; }
    }
}
